using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Exceptions;
using DotNetAgent.Util.Exceptions;
using System;
using System.Collections;

namespace DotNetAgent.ApiImpl
{
    /// <summary>
    /// Turns a parsed API message into agent objects; each helper swallows bad input and returns
    /// null, false or Default instead of throwing.
    /// </summary>
    internal class ApmInsightTraceReceiver
    {
        public static IJointPointSignature CreateJoinPointSignature(Hashtable responseObj)
        {
            IJointPointSignature ios = null;
            try
            {
                // A non-string value makes the cast throw and the method return null; "cpn" alone
                // is optional and defaults to empty.
                string sqno = (string)responseObj["this"];
                string className = (string)responseObj["cn"];
                string methodName = (string)responseObj["mn"];
                string componentName = string.Empty;
                if (responseObj.ContainsKey("cpn"))
                    componentName = (string)responseObj["cpn"];
                ios = new JointPointSignature(sqno, methodName, className, componentName);
            }
            catch (Exception)
            {
            }
            return ios;
        }

        public static IException CreateException(Hashtable responseObj)
        {
            IException ex = null;
            try
            {
                string svrEl = (string)responseObj["ex"];
                string emsg = (string)responseObj["msg"];
                // Missing keys give null message or type; a non-string value makes this return
                // null.
                ex = new ExceptionModel(emsg, svrEl);
            }
            catch
            {
            }
            return ex;
        }

        public static bool IsParam(Hashtable responseObj)
        {
            try
            {
                string ai = (string)responseObj["ai"];
                // A missing "ai" makes Equals throw on null, which is caught and reported as
                // false.
                if (ai.Equals("param"))
                    return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Maps the "ai" field to an option; a missing, non-string or unknown value yields Default.
        /// </summary>
        internal static APIOption GetAPIOption(Hashtable responseObj)
        {
            APIOption th = APIOption.Default;
            try
            {
                string ai = (string)responseObj["ai"];
                switch (ai)
                {
                    case "start": th = APIOption.Start; break;
                    case "stop": th = APIOption.Stop; break;
                    case "error": th = APIOption.Error; break;
                    case "param": th = APIOption.Param; break;
                    case "sum": th = APIOption.Sum; break;
                    case "avg": th = APIOption.Avg; break;
                    case "txn": th = APIOption.TxnName; break;
                }
            }
            catch
            {
            }
            return th;
        }
    }
}
