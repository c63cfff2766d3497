/*
 * Store that returns error metric data for a given error info. It can merge another store into
 * itself, copy its entries into dictionaries the caller owns, update from a Hashtable, and add
 * itself to a JSON map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DotNetAgent.BasicTypes.Trackers.Exceptions;

namespace DotNetAgent.BasicTypes.Metrics
{
    public interface IExceptionStore
    {
        void ResetData();

        IErrorMetricData GetErrorData(IErrorInfo exceptionInfo);

        void UpdateStore(IExceptionStore exceptionStore);

        void CopyToErrorMetricData(Dictionary<String, IErrorMetricData> exceptionMetricDest);
        void CopyToLogMetricData(Dictionary<String, IErrorMetricData> logMetricDest);

        void UpdateErrors(Hashtable logMetricMap);

        void AddJSONObject(IDictionary<String, Object> map);
    }
}
