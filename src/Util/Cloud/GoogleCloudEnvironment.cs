/*
 * Describes Google Cloud detection through its compute metadata endpoint; InstanceName is left
 * null.
 */
namespace DotNetAgent.Util.Cloud
{
    public class GoogleCloudEnvironment : CloudEnvironment
    {
        public GoogleCloudEnvironment() {
            this.Name = "GOOGLECLOUD";
            this.detectionStrategy = new UrlDetectionStrategy("http://" + MetadataHost + "/computeMetadata/v1/");
        }
    }
}
