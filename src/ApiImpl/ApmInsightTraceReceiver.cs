/*
 * Static helpers that read fields from a parsed API message Hashtable. Each one catches its own
 * errors and falls back to null, false or APIOption.Default, so a message with missing or
 * non-string entries never throws out of these methods.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Exceptions;
using DotNetAgent.Util.Exceptions;
using System;
using System.Collections;

namespace DotNetAgent.ApiImpl
{
    internal class ApmInsightTraceReceiver
    {
        /// <summary>
        /// "this", "cn" and "mn" are read directly, so a missing key gives a null name; only "cpn"
        /// is optional and defaults to empty. A non-string value makes its cast throw, and the
        /// method then returns null.
        /// </summary>
        public static IJointPointSignature CreateJoinPointSignature(Hashtable responseObj)
        {
            IJointPointSignature signature = null;
            try
            {
                string thisObjectType = (string)responseObj["this"];
                string className = (string)responseObj["cn"];
                string methodName = (string)responseObj["mn"];
                string componentName = string.Empty;
                if (responseObj.ContainsKey("cpn"))
                    componentName = (string)responseObj["cpn"];
                signature = new JointPointSignature(thisObjectType, methodName, className, componentName);
            }
            catch (Exception)
            {
            }
            return signature;
        }

        /// <summary>
        /// Returns null when "ex" or "msg" holds a non-string value; missing keys yield a model
        /// built from null values.
        /// </summary>
        public static IException CreateException(Hashtable responseObj)
        {
            IException ex = null;
            try
            {
                string exceptionType = (string)responseObj["ex"];
                string emsg = (string)responseObj["msg"];
                ex = new ExceptionModel(emsg, exceptionType);
            }
            catch
            {
            }
            return ex;
        }

        /// <summary>
        /// A missing "ai" leaves ai null, so Equals throws and the catch turns that into false. The
        /// match is exact and case-sensitive.
        /// </summary>
        public static bool IsParam(Hashtable responseObj)
        {
            try
            {
                string ai = (string)responseObj["ai"];
                if (ai.Equals("param"))
                    return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. "txn" maps to TxnName, but "TXN", a missing key (a
        /// null switch value matches no case) or an unknown word all leave Default.
        /// </summary>
        internal static APIOption GetAPIOption(Hashtable responseObj)
        {
            APIOption option = APIOption.Default;
            try
            {
                string ai = (string)responseObj["ai"];
                switch (ai)
                {
                    case "start": option = APIOption.Start; break;
                    case "stop": option = APIOption.Stop; break;
                    case "error": option = APIOption.Error; break;
                    case "param": option = APIOption.Param; break;
                    case "sum": option = APIOption.Sum; break;
                    case "avg": option = APIOption.Avg; break;
                    case "txn": option = APIOption.TxnName; break;
                }
            }
            catch
            {
            }
            return option;
        }
    }
}
