/*
 * Describes AWS: detection succeeds when the metadata root answers, and the constructor stores the
 * instance-id endpoint's raw response body as InstanceName, making HTTP requests during
 * construction.
 */
namespace DotNetAgent.Util.Cloud
{
    public class AWSCloudEnvironment : CloudEnvironment
    {
        public AWSCloudEnvironment()
        {
            this.Name = "AWS";
            this.detectionStrategy = new UrlDetectionStrategy("http://" + MetadataHost + "/latest/meta-data");
            string instanceMetaData = "http://" + MetadataHost + "/latest/meta-data/instance-id";
            InstanceName = GetInstanceId(instanceMetaData);
        }

        public override string GetInstanceId(string instanceMetaDataUrl)
        {
            return base.GetInstanceId(instanceMetaDataUrl);
        }
    }
}
