/*
 * Describes an Azure VM, detected through the maintenance metadata endpoint. The constructor
 * fetches the InstanceInfo document over HTTP and keeps its ID field as InstanceName.
 */
using System;
using System.Collections;

namespace DotNetAgent.Util.Cloud

{
    public class AzureCloudEnvironment : CloudEnvironment
    {
        public AzureCloudEnvironment()
        {
            this.Name = "AZURE_VM";
            this.detectionStrategy = new UrlDetectionStrategy("http://" + MetadataHost + "/metadata/v1/maintenance");
            string instanceMetaData = "http://" + MetadataHost + "/metadata/v1/InstanceInfo";
            InstanceName = GetInstanceId(instanceMetaData);
        }
        /// <summary>
        /// The response must parse to a Hashtable with an "ID" key, or the result is null; for
        /// example {"ID":"abc"} gives "abc".
        /// </summary>
        public override string GetInstanceId(string instanceMetaDataUrl)
        {
            string id = null;
            string response = base.GetInstanceId(instanceMetaDataUrl);
            if (!string.IsNullOrEmpty(response))
            {
                Hashtable table = JSONAdaptor.JSONFormatter.Instance.ToObject(response) as Hashtable;
                if (table != null && table.ContainsKey("ID"))
                    id = Convert.ToString(table["ID"]);
            }
            return id;
        }
    }
}
