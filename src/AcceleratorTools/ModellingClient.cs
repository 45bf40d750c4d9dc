/*
 * Wraps a remote modelling server's application object for callers that create, read, change and
 * delete model elements. The connection is opened lazily from settings supplied by the context
 * manager, and at most one server model is held open at a time. The element operations first call
 * checkModelOpened, which connects and authenticates if needed and opens the requested model,
 * closing and saving any other one. Every server call's integer return code passes through
 * checkReturnCode, which logs it and throws on any nonzero value. Dispose quits the client and
 * clears all state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace SELVANO.SELVANOSuite.AcceleratorTools
{
    public class ModellingClient : IModellingClient, IDisposable
    {
        /// <summary>
        /// Used only when the "modellingserverport" setting is missing or empty; it is turned into
        /// a string and then parsed back, like a configured value.
        /// </summary>
        public static int DEFAULT_PORT = 4251;

        /// <summary>
        /// Assigned only after both connect and authenticate succeed, so a null here means the next
        /// call starts the whole sign-in again.
        /// </summary>
        private proguide.PGApplication client = null;
        /// <summary>
        /// Non-null only while a server model is open; it is always cleared together with
        /// openModelId.
        /// </summary>
        private proguide.PGModel model = null;

        private IContextManager context = null;

        /// <summary>
        /// Zero means no model is open, which is why zero can't be used as a real model id by the
        /// checks below.
        /// </summary>
        private int openModelId = 0;

        public ModellingClient(IContextManager context)
        {
            this.context = context;
        }

        private void checkClientOpened()
        {
            if (client == null)
            {
                // The client is kept only once it has connected and signed in, so a failure is
                // retried on the next call.
                proguide.PGApplication client = new proguide.PGApplication();
                // The value is parsed with int.Parse, so a non-numeric port setting throws
                // FormatException before any connection attempt.
                string port = context.getOptionalApplicationSetting("modellingserverport");
                if (string.IsNullOrEmpty(port))
                    port = "" + DEFAULT_PORT;

                int returnCode = client.ConnectToServer(context.getMandatoryNotEmptyApplicationSetting("servername"), int.Parse(port));
                checkReturnCode(returnCode, "connecting to server");

                string showclient = context.getOptionalApplicationSetting("showclient");
                if (string.IsNullOrEmpty(showclient))
                    showclient = "0";
                // Only the value 1 selects UI mode 1; any other number, for example "2", gives
                // mode 0.
                client.SetUIMode((proguide.UIMode)(int.Parse(showclient) == 1 ? 1 : 0));

                // Unlike the server and user names, the password is read with the plain mandatory
                // getter and the domain with the optional one.
                returnCode = client.Authenticate(context.getMandatoryNotEmptyApplicationSetting("username"), context.getMandatoryApplicationSetting("password"), context.getOptionalApplicationSetting("domain"));
                checkReturnCode(returnCode, "authenticating to server");
                this.client = client;
            }
        }

        public void openModel(int modelId)
        {
            checkClientOpened();
            // Saves and closes the current model first; if that close fails, the exception stops
            // the open and the old model stays referenced.
            closeModel(1);
            object modelobject;
            int returnCode = client.OpenServerModel(modelId, out modelobject);
            checkReturnCode(returnCode, "opening server model");
            // The model and its id are stored only after the return code was 0.
            this.model = (proguide.PGModel)modelobject;
            this.openModelId = modelId;
        }

        private void closeModel(int save)
        {
            if (model == null)
                return;
            // The flag is 1 to save and 0 to discard; the fields below are cleared only when the
            // close succeeds.
            int returnCode = model.CloseModel(save);
            checkReturnCode(returnCode, "closing model");

            model = null;
            this.openModelId = 0;
        }

        /**
         * Closes model without saving even if there are changes since open.
         */
        public void closeModelWithoutSaving()
        {
            closeModel(0);
        }

        /*
         * Checks the given model id.
         */
        private void checkModelOpened(int modelId)
        {
            checkClientOpened();
            // Example: with model 5 open, modelId 0 reuses 5, modelId 5 does nothing, and modelId
            // 7 closes 5 with saving and opens 7.
            if (modelId == 0 && openModelId != 0)
            {
                // Model id not given and a model opened - use it.
            } else if (openModelId == 0)
            {
                // No model opened
                openModel(modelId);
                this.openModelId = modelId;
            }
            else if (openModelId != modelId)
            {
                // A model open but not given modelid - open a new model
                closeModel(1);
                openModel(modelId);
                this.openModelId = modelId;
            }
            // Else ok, open and asked for the same model.
        }

        public int createElement(int modelId, string typename, string elementName, string parameters)
        {
            checkModelOpened(modelId);
            object returnValue = null;

            int returnCode = model.CreateElement(typename, elementName, parameters, ref returnValue);
            
            checkReturnCode(returnCode, "creating element (typename=\"" + typename+ "\", name=\"" + elementName + "\", parameters=\"" + parameters + "\")");

            // The server's result is unboxed as the new element's integer id.
            return (int)returnValue;
        }

        public string createInstance(int modelId, int elementId, string parameters) {
            checkModelOpened(modelId);

            object output = null;
            int returnCode = model.CreateInstance(elementId, parameters, ref output);
            checkReturnCode(returnCode, "creating element instance for elementId=\"" + elementId + "\" with parameters \"" + parameters + "\"");

            return (string)output;
        }

        public void setProperty(int modelId, int elementId, string propertyName, object value)
        {
            checkModelOpened(modelId);
            int returnCode = model.SetProperty(elementId, propertyName, value);
            // valueString is built only for the log and error message; types other than string and
            // int[,] appear as an empty value.
            string valueString = "";

            if (value is string)
                valueString = (string)value;
            else if (value is int[,]) {
                int[,] intArray = (int[,])value;
                List<String> strList = new List<string>();
                // Assumes three columns, so rows are Length / 3; for {{1,2,3},{4,5,6}} the text is
                // "(1,2,3),(4,5,6)".
                for (int i = 0; i < (intArray.Length / 3); i++)
                    strList.Add("(" + intArray[i, 0] + "," + intArray[i, 1] + "," + intArray[i, 2] + ")");
                valueString = string.Join(",", strList.ToArray());
            }

            checkReturnCode(returnCode, "setting property (elementId=\"" + elementId + "\", property=\"" + propertyName + "\", value=\"" + valueString + "\")");
        }

        /**
         * Returns 'object' which is usually either 'string' or object[x,2] where x is the number of key-value pairs.
         */
        public object getProperty(int modelId, int elementId, string propertyName)
        {
            checkModelOpened(modelId);
            object returnvalue;
            int returnCode = model.GetProperty(elementId, propertyName, out returnvalue);
            checkReturnCode(returnCode, "getting property (elementId=\"" + elementId + "\", property=\"" + propertyName + "\")");
            return returnvalue;
        }

        public int deleteElement(int modelId, int elementId, string parameters)
        {
            checkModelOpened(modelId);
            int returnCode = model.DeleteElement(elementId, parameters);
            checkReturnCode(returnCode, "deleting element (elementId=\"" + elementId + "\", parameters=\"" + parameters + "\")");
            // Returns the id that was passed in, not anything reported by the server.
            return elementId;
        }

        public void saveModel()
        {
            // Unlike the element operations, this does not call checkModelOpened, so a model must
            // already be open.
            int returnCode = model.SaveModel();
            checkReturnCode(returnCode, "saving model");
        }

        /**
         * Get modelId by name using SELVANO Modelling Client API.
         */
        public int getModelIdByName(string modelName)
        {
            checkClientOpened();

            object output;
            int returnCode = client.GetServerModels(out output);
            checkReturnCode(returnCode, "getting server models");

            object[,] map = (object[,])output;
            // Treats the result as rows of 14 columns, compares column 9 to the name with exact,
            // case-sensitive equality and returns column 1 of the first match.
            for (int q = 0; q < (map.Length / 14); q++)
            {
                string key = (string)map[q, 9];
                if (key == modelName)
                {
                    return (int)map[q, 1];
                }
            }

            throw new Exception("model with name \"" + modelName + " \" was not found");
        }

        private void checkReturnCode(int returnCode, string task)
        {
            ILogger log = context.getLogger();
            // The first character of the task is upper-cased, so "saving model" with code 0 logs
            // "Saving model (0)"; this verbose entry is written even when the call failed.
            log.writeLog(task.ElementAt(0).ToString().ToUpper() + task.Substring(1) + " (" + returnCode + ")", LogLevel.verbose);
            if(returnCode != 0)
                throw new Exception("SELVANO Modelling Client returned an error code "+returnCode+". Error occurred when " + task+". (http://kb.example/docs/index.html?returnvalues.htm)");
        }

        public void Dispose()
        {
            if (client != null)
            {
                // Quit is called only if a connection was completed; a nonzero code throws before
                // the fields below are reset.
                int returnCode = client.Quit(0);
                checkReturnCode(returnCode, "closing client");
            }
            // Clearing the fields makes any later call reconnect through checkClientOpened.
            this.model = null;
            this.client = null;
            this.openModelId = 0;
        }

        /// <summary>
        /// A helper method to convert key-value-parameters dictionary to a string in a format that is easy to parse by
        /// PGApplication.CreateElement method.
        /// </summary>
        /// <param name="inputDictionary"></param>
        /// <returns></returns>
        public static string parametersDictionaryToString(Dictionary<string, string> inputDictionary)
        {
            // Pairs come in the dictionary's enumeration order, so {a:1, b:2} gives "a=1;b=2" and
            // an empty dictionary gives an empty string; keys or values containing ";" or "=" are
            // written as-is.
            List<string> list = new List<string>();
            foreach (string key in inputDictionary.Keys)
            {
                list.Add(key + "=" + inputDictionary[key]);
            }
            return string.Join(";", list.ToArray());
        }


    }
}
