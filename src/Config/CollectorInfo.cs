/*
 * Holds what is needed to reach the collector: host, port, HTTP or HTTPS choice, proxy details,
 * collection interval and license key. Setters are internal, so only this assembly fills in values
 * that others read. Clone builds a separate instance carrying the same values.
 */
using System;
using DotNetAgent.BasicTypes.Config;

namespace DotNetAgent.Config
{
    public class CollectorInfo : ICollectorInfo, ICloneable
    {
        #region CTor.
        public CollectorInfo()
        {
        }
        public CollectorInfo(string host, int port)
        {
            this.ApmHost = host;
            this.ApmPort = port;
        }
        #endregion

        #region Private_Variables
        /// <summary>
        /// Never null: the setter ignores null or empty values, so the key stays string.Empty until
        /// a non-empty one arrives.
        /// </summary>
        string licenseKey = string.Empty;
        /// <summary>
        /// Filled lazily by CroppedLicenseKey and kept after that.
        /// </summary>
        string croppedLicenseKey = string.Empty;
        const int CROPPED_LICENSE_KEY_LENGTH = 12;
        #endregion

        #region Public_Members
        public string ApmHost
        {
            get;
            internal set;
        }
        public int ApmPort
        {
            get;
            internal set;
        }


        public bool IsHTTPS
        {
            get;
            internal set;
        }

        public string Protocol
        {
            get
            {
                return IsHTTPS ? "https" : "http";
            }
        }
        public string LicenseKey
        {
            get
            {
                return licenseKey;
            }
            internal set
            {
                if (!string.IsNullOrEmpty(value))
                    licenseKey = value;
            }
        }

        public string CroppedLicenseKey
        {
            get
            {
                // Takes the last 12 characters of the key; for example, a 32-character key yields
                // characters 20 through 31. While the key is empty, the cropped key stays empty
                // and is retried on later reads. Once computed, it is kept, so a later LicenseKey
                // change does not refresh it.
                if(string.IsNullOrEmpty(croppedLicenseKey) && !string.IsNullOrEmpty(licenseKey))
                {
                    croppedLicenseKey = licenseKey.Substring(licenseKey.Length - CROPPED_LICENSE_KEY_LENGTH,CROPPED_LICENSE_KEY_LENGTH);
                }
                return croppedLicenseKey;
            }
        }
        public float DataCollectionInterval
        {
            get;
            internal set;
        }
        public bool IsBehindProxy
        {
            get;
            internal set;
        }
        public string ProxyServerHost
        {
            get;
            internal set;
        }
        public int ProxyServerPort
        {
            get;
            internal set;
        }
        public string ProxyAuthUser
        {
            get;
            internal set;
        }
        public string ProxyAuthPassword
        {
            get;
            internal set;
        }
        #endregion

        #region ICloneable Members
        /// <summary>
        /// The cropped key is not copied, so the clone derives it again from the copied license key
        /// on first read. Copying LicenseKey through its setter means an empty source key leaves
        /// the clone's key at string.Empty.
        /// </summary>
        public object Clone()
        {
            CollectorInfo clone = new CollectorInfo(this.ApmHost, this.ApmPort);
            clone.DataCollectionInterval = this.DataCollectionInterval;
            clone.IsBehindProxy = this.IsBehindProxy;
            clone.ProxyServerHost = this.ProxyServerHost;
            clone.ProxyServerPort = this.ProxyServerPort;
            clone.ProxyAuthUser = this.ProxyAuthUser;
            clone.ProxyAuthPassword = this.ProxyAuthPassword;
            clone.LicenseKey = this.LicenseKey;
            clone.IsHTTPS = this.IsHTTPS;
            return clone;
        }

        #endregion
    }
}
