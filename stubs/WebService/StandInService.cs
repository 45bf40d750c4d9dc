// Stand-in for the suite's web service: its operations, as the library's own service contract
// declares them, computed from the objects of the ObjectStore.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

namespace WebService
{
    public class StandInService : IService
    {
        private readonly ObjectStore store;
        private readonly string address;
        private readonly HashSet<string> sessions = new HashSet<string>();

        public StandInService(ObjectStore store, string address)
        {
            this.store = store;
            this.address = address;
        }

        /// <summary>
        /// A session id handed out by Authenticate, or an empty one for a caller signed in by Windows.
        /// </summary>
        private void CheckSession(string sessionId)
        {
            if (!string.IsNullOrEmpty(sessionId) && !sessions.Contains(sessionId))
                throw new ArgumentException("Session \"" + sessionId + "\" is not valid");
        }

        public string Authenticate(string username, string password)
        {
            string stored;
            if (username == null || !store.Users.TryGetValue(username, out stored) || stored != password)
                throw new ArgumentException("Wrong username or password");
            string sessionId = Guid.NewGuid().ToString();
            sessions.Add(sessionId);
            return sessionId;
        }

        public string GetAttributeAsString(string sessionId, string objectId, string attribute, string options)
        {
            CheckSession(sessionId);
            return store.Get(objectId).Value(attribute ?? "") ?? "";
        }

        public ResultSet QueryObjects(string sessionId, string query, string criteria, string sortBy, string attributes, string options)
        {
            CheckSession(sessionId);
            return store.Query(query, criteria, sortBy, attributes);
        }

        public string GetPortalUrl(string sessionId, string objectId, string view, string options)
        {
            CheckSession(sessionId);
            return address + "portal/?object=" + Uri.EscapeDataString(store.Get(objectId).Id) + "&view=" + Uri.EscapeDataString(view ?? "");
        }

        public string CreateObject(string sessionId, string namespaceId, string typename, string name, string parentIds, string[][] attributes, string options)
        {
            CheckSession(sessionId);
            return store.Create(namespaceId, typename, name, parentIds, attributes);
        }

        public void SetAttribute(string sessionId, string objectId, string attribute, string value, string options)
        {
            SetAttributes(sessionId, objectId, new[] { new[] { attribute, value } }, options);
        }

        public void SetAttributes(string sessionId, string objectIds, string[][] attributes, string options)
        {
            CheckSession(sessionId);
            List<StoredObject> targets = (objectIds ?? "").Split(',').Select(store.Get).ToList();
            foreach (StoredObject target in targets)
                foreach (string[] pair in attributes ?? new string[0][])
                    target.Values[pair[0]] = pair[1];
        }

        public BinaryData GetBinaryData(string sessionId, string objectId, string attribute, string options)
        {
            CheckSession(sessionId);
            BinaryData data;
            return store.Get(objectId).Binaries.TryGetValue(attribute ?? "", out data) ? data : null;
        }

        /// <summary>
        /// The object's graph, in the media type that the options' type= value names.
        /// </summary>
        public BinaryData GetGraph(string sessionId, string objectId, string options)
        {
            CheckSession(sessionId);
            StoredObject stored = store.Get(objectId);
            if (stored.Graph == null) return null;
            string type = (options ?? "").Split(',').Select(option => option.Split('=')).Where(pair => pair.Length == 2 && pair[0].Trim().ToLower() == "type").Select(pair => pair[1].Trim()).FirstOrDefault();
            return new BinaryData { Content = stored.Graph, MimeType = "image/" + type };
        }

        public Stream GetGraphAsStream(string sessionId, string objectId, string options)
        {
            BinaryData graph = GetGraph(sessionId, objectId, options);
            return new MemoryStream(graph == null ? new byte[0] : graph.Content);
        }

        public void DeleteObject(string sessionId, string objectId, string options)
        {
            CheckSession(sessionId);
            store.Delete(objectId);
        }
    }
}
