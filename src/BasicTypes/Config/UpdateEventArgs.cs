/*
 * Event payload that keeps only whitelisted update and configuration keys from an incoming
 * Hashtable.
 */
namespace DotNetAgent.BasicTypes.Config
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class UpdateEventArgs : EventArgs
    {
        Hashtable dataDictionary;
        /// <summary>
        /// The field initializer runs before the constructor body, so the loop finds this list
        /// already filled.
        /// </summary>
        List<string> validKeys = new List<string> {
            BasicTypesConstants.UPDATE_AVAILABLE,
            BasicTypesConstants.UPDATE_CANCELLED,
            BasicTypesConstants.AGENT_SPECIFIC_CONFIG,
            BasicTypesConstants.CUSTOM_CONFIG_INFO,
            BasicTypesConstants.ENABLE_AUTOUPDATE,
            BasicTypesConstants.AUTOUPDATE_SCHEDULE,
            BasicTypesConstants.SCHEDULED_DAY_OF_WEEK,
            BasicTypesConstants.ENABLE_IIS_AGENT
        };

        public UpdateEventArgs(Hashtable dataDictionary)
        {
            this.dataDictionary = new Hashtable();
            // Missing keys are skipped, and null values are still copied. An input holding
            // scheduledtime and update.status keeps only scheduledtime.
            foreach (string key in validKeys)
            {
                if (dataDictionary.ContainsKey(key))
                    this.dataDictionary[key] = dataDictionary[key];
            }
        }

        public Hashtable Data
        {
            // Returns the filtered table itself, not a copy.
            get { return dataDictionary; }
        }
    }
}
