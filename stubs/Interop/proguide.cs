// Stand-in for the modelling server's COM API (proguide), as ModellingClient calls it: an
// in-process server whose models live in a static store seeded from models.xml. An opened model
// works on a copy of the stored one until it is saved.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace proguide
{
    public enum UIMode
    {
        Hidden = 0,
        Shown = 1
    }

    internal class ElementData
    {
        public string Typename;
        public string Name;
        public Dictionary<string, object> Properties = new Dictionary<string, object>();
        public List<string> Instances = new List<string>();

        public ElementData Copy()
        {
            var copy = new ElementData { Typename = Typename, Name = Name };
            copy.Properties = new Dictionary<string, object>(Properties);
            copy.Instances = new List<string>(Instances);
            return copy;
        }
    }

    internal class ModelData
    {
        public int Id;
        public string Name;
        public Dictionary<int, ElementData> Elements = new Dictionary<int, ElementData>();

        public ModelData Copy()
        {
            var copy = new ModelData { Id = Id, Name = Name };
            foreach (var pair in Elements) copy.Elements[pair.Key] = pair.Value.Copy();
            return copy;
        }
    }

    internal static class ModelStore
    {
        public static readonly object Lock = new object();
        public static readonly Dictionary<int, ModelData> Models = new Dictionary<int, ModelData>();
        private static int lastElementId;

        static ModelStore()
        {
            foreach (XElement model in Interop.SeedData.Load("modelling").Elements("model"))
            {
                var data = new ModelData { Id = (int)model.Attribute("id"), Name = (string)model.Attribute("name") };
                foreach (XElement element in model.Elements("element"))
                {
                    var elementData = new ElementData { Typename = (string)element.Attribute("typename"), Name = (string)element.Attribute("name") };
                    foreach (XElement property in element.Elements("property"))
                        elementData.Properties[(string)property.Attribute("name")] = property.Value;
                    data.Elements[(int)element.Attribute("id")] = elementData;
                    lastElementId = Math.Max(lastElementId, (int)element.Attribute("id"));
                }
                Models[data.Id] = data;
            }
        }

        /// <summary>
        /// Element ids are unique across the server, so models worked on side by side never clash.
        /// </summary>
        public static int NewElementId()
        {
            lock (Lock) return ++lastElementId;
        }
    }

    public class PGApplication : Interop.StandInApplication
    {
        public int SetUIMode(UIMode mode)
        {
            return 0;
        }

        public int OpenServerModel(int modelId, out object model)
        {
            model = null;
            if (!signedIn) return 3;
            lock (ModelStore.Lock)
            {
                ModelData data;
                if (!ModelStore.Models.TryGetValue(modelId, out data)) return 4;
                model = new PGModel(data.Copy());
            }
            return 0;
        }

        /// <summary>
        /// One row a model in 14 columns: column 1 holds the id and column 9 the name.
        /// </summary>
        public int GetServerModels(out object table)
        {
            table = null;
            if (!signedIn) return 3;
            lock (ModelStore.Lock)
            {
                var models = ModelStore.Models.Values.ToList();
                var rows = new object[models.Count, 14];
                for (int i = 0; i < models.Count; i++)
                {
                    rows[i, 1] = models[i].Id;
                    rows[i, 9] = models[i].Name;
                }
                table = rows;
            }
            return 0;
        }

        public int Quit(int option)
        {
            return Disconnect();
        }
    }

    public class PGModel
    {
        private ModelData data;

        internal PGModel(ModelData data)
        {
            this.data = data;
        }

        public int CreateElement(string typename, string name, string parameters, ref object elementId)
        {
            if (string.IsNullOrEmpty(typename)) return 5;
            int id = ModelStore.NewElementId();
            data.Elements[id] = new ElementData { Typename = typename, Name = name };
            elementId = id;
            return 0;
        }

        public int CreateInstance(int elementId, string parameters, ref object instanceId)
        {
            ElementData element;
            if (!data.Elements.TryGetValue(elementId, out element)) return 6;
            string id = elementId + "_" + (element.Instances.Count + 1);
            element.Instances.Add(id);
            instanceId = id;
            return 0;
        }

        public int SetProperty(int elementId, string name, object value)
        {
            ElementData element;
            if (!data.Elements.TryGetValue(elementId, out element)) return 6;
            element.Properties[name] = value;
            return 0;
        }

        public int GetProperty(int elementId, string name, out object value)
        {
            value = null;
            ElementData element;
            if (!data.Elements.TryGetValue(elementId, out element)) return 6;
            if (!element.Properties.TryGetValue(name, out value)) return 7;
            return 0;
        }

        public int DeleteElement(int elementId, string parameters)
        {
            return data.Elements.Remove(elementId) ? 0 : 6;
        }

        public int SaveModel()
        {
            lock (ModelStore.Lock) ModelStore.Models[data.Id] = data.Copy();
            return 0;
        }

        /// <summary>
        /// 1 stores the model's changes, 0 drops them.
        /// </summary>
        public int CloseModel(int save)
        {
            if (save == 1) SaveModel();
            data = null;
            return 0;
        }
    }
}
