/*
 * Describes DigitalOcean detection through its metadata endpoint; InstanceName is left null.
 */
namespace DotNetAgent.Util.Cloud
{
    public class DigitalOceanCloudEnvironment : CloudEnvironment
    {
        public DigitalOceanCloudEnvironment() {
            this.Name = "DIGITALOCEAN";
            this.detectionStrategy = new UrlDetectionStrategy("http://" + MetadataHost + "/metadata/v1/");
        }
    }
}
