/*
 * Wraps one metrics client session that holds a single connection and at most one open model at a
 * time. Each public operation first makes sure the connection exists, then switches the open model
 * to the requested id, then calls the model. Every return code goes to checkReturnCode, which logs
 * it at verbose level and throws on any non-zero code. Dispose ends the session and resets the
 * shared state.
 */
using System;
using System.Linq;
using SCClient;

namespace SELVANO.SELVANOSuite.AcceleratorTools
{
	public class MetricsClient : IMetricsClient, IDisposable
	{
		/// <summary>
		/// Used when the "metricsserverport" setting is empty; it is turned into the string "20761"
		/// and parsed back like any configured value.
		/// </summary>
		public static Int32 DEFAULT_PORT = 20761;
		SCApplication client = null;
		SCModel model = null;
		IContextManager context = null;
		Int32 openModelId = 0;

		public MetricsClient(IContextManager context)
		{
			this.context = context;
		}

		/// <summary>
		/// The connection is made lazily on first use and is reused afterwards; it is kept only once
		/// it has connected and signed in, so a failure is retried on the next call.
		/// </summary>
		void checkClientOpened()
		{
			if (client == null)
			{
				SCApplication client = new SCApplication();

				String port = context.getOptionalApplicationSetting("metricsserverport");
				if (String.IsNullOrEmpty(port))
					port = DEFAULT_PORT + "";
				// Int32.Parse throws on a non-numeric port setting before any connection attempt
				// is made.
				Int32 ret = client.ConnectToServer(context.getMandatoryNotEmptyApplicationSetting("servername"), Int32.Parse(port));
				checkReturnCode(ret, "connecting to server");

				String showclient = context.getOptionalApplicationSetting("showclient");
				if (String.IsNullOrEmpty(showclient))
					showclient = "0";
				// An empty "showclient" setting means UI mode 0.
				client.SetUIMode(Int32.Parse(showclient));

				ret = client.Authenticate(context.getMandatoryNotEmptyApplicationSetting("username"), context.getMandatoryApplicationSetting("password"), context.getOptionalApplicationSetting("domain"));
				checkReturnCode(ret, "authenticating to server");
				this.client = client;
			}
		}

		public void openModel(Int32 modelId)
		{
			checkClientOpened();
			// Any model already open is closed first, so the session holds at most one model.
			closeModel();

			Object model;
			Int32 ret = client.OpenModel(modelId, out model);
			checkReturnCode(ret, "opening model by id");
			this.model = (SCModel)model;
			openModelId = modelId;
		}

		void closeModel()
		{
			if (model == null)
				return;
			
			Int32 ret = model.CloseModel();
			checkReturnCode(ret, "closing model");

			model = null;
			openModelId = 0;
		}

		void checkModelOpened(Int32 modelId)
		{
			checkClientOpened();

			// A zero id means "use whatever model is open"; any other id that differs from the
			// open one causes a close and a reopen.
			if (modelId == 0 && openModelId != 0)
			{
				//Don't need to check anything...
			}
			else if (openModelId == 0)
			{
				openModel(modelId);
				openModelId = modelId;
			}
			else if (openModelId != modelId)
			{
				closeModel();
				openModel(modelId);
				openModelId = modelId;
			}
		}

		public void refreshDrillDown(Int32 modelId, Int32 targetObjectId)
		{
			checkModelOpened(modelId);
			if (model == null)
				throw new Exception("Model is not opened");
			
			Int32 ret = model.RefreshDrillDown(targetObjectId);
			checkReturnCode(ret, "RefreshDrillDown (targetObjectId=\"" + targetObjectId + "\")");
		}

		public void applyInheritanceProperties(Int32 modelId, Int32 scorecardId, String applyParameter, Int32 applyWholeChain)
		{
			checkModelOpened(modelId);
			if (model == null)
				throw new Exception("Model is not opened");

			Int32 ret = model.ApplyInheritanceProperties(scorecardId, applyParameter, applyWholeChain);
			checkReturnCode(ret, "ApplyInheritanceProperties (scorecardId=\"" + scorecardId + "\", applyParameter=\"" + applyParameter + "\", applyWholeChain=\"" + applyWholeChain + "\")");
		}

		public void recalculate(Int32 modelId, Int32 periodId, Object date)
		{
			checkModelOpened(modelId);
			if (model == null)
				throw new Exception("Model is not opened");

			Int32 ret = model.Recalculate(periodId, date);
			checkReturnCode(ret, "Recalculate (periodId=\"" + periodId + "\", date=\"" + date + "\")");
		}


		public Int32 getModelIdByName(String modelName)
		{
			checkClientOpened();

			Object models;
			Int32 ret = client.GetModels(out models);
			checkReturnCode(ret, "getting models");

			// The table has one row a model: the id and the name. The first matching row wins.
			Object[,] map = (Object[,])models;
			for (Int32 q = 0; q < map.GetLength(0); q++)
			{
				// The cast and == compare names exactly, including case.
				if ((String)map[q, 1] == modelName)
					return (Int32)map[q, 0];
			}

			throw new Exception("model with name \"" + modelName + "\" was not found");
		}

		void checkReturnCode(Int32 returnCode, String task)
		{
			// The first letter of the task is capitalised, so "connecting to server" with code 0
			// is logged as "Connecting to server (0)".
			context.getLogger().writeLog(task.ElementAt(0).ToString().ToUpper() + task.Substring(1) + " (" + returnCode + ")", LogLevel.verbose);
			
			if (returnCode != 0)
				throw new Exception("SELVANO Metrics Client returned an error code " + returnCode + ". Error occurred when " + task + ". (http://kb.example/index.html?returnvalues.htm)");
		}

		public void Dispose()
		{
			if (client != null)
			{
				// Quit is called only when a connection was kept; the fields are reset either way,
				// so a later call would connect again.
				client.Quit();
			}
			model = null;
			client = null;
			openModelId = 0;
		}
	}
}
