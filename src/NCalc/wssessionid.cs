using System.Linq;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

/// <summary>
/// Gets the session id from the current web service client. Returns an empty string if there is no
/// web service client or no session id.
/// </summary>
namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Returns "" instead of null whenever no session id is available.
    /// </summary>
    public class wssessionid : CustomFunctionBase
    {
        public wssessionid(global::NCalc.FunctionArgs args, IContextManager context) :
                  base(args, context, 0, new string[] { })
        {
        }

        public override object evaluate()
        {
            if(context != null && context.getWebServiceClient() != null)
            {
                // The client is requested again here, so the value can differ from the one checked
                // above if the context returns a different client.
                string sessionId = context.getWebServiceClient().getWebServiceSessionId();
                if (sessionId == null)
                    sessionId = "";
                
                return sessionId;
            }
            else
            {
                return "";
            }
        }
    }
}
