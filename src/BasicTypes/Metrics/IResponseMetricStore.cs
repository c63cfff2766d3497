/*
 * Store of response code metric data looked up by integer status code. It can reset, merge another
 * store, update from a Hashtable, and add itself to a JSON map.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DotNetAgent.BasicTypes.Metrics
{
    public interface IResponseMetricStore
    {

        void ResetData();

        void UpdateStore(IResponseMetricStore errCodeStore);

        void UpdateResponseData(Hashtable errData);

        IResponseCodeMetricData GetResponseData(int statusCode);

        void AddJSONObject(IDictionary<String, Object> map);


    }
}
