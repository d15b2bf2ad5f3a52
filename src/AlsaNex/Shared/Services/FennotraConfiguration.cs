/*
 * Wraps a dictionary of string settings and exposes fixed keys for the database server, name, user
 * name, password and account code as read-only properties. Each of those properties reads its
 * value through the indexer.
 */
using System.Collections.Generic;

namespace AlsaNex.Shared.Services
{
    public class FennotraConfiguration
    {

        private Dictionary<string, string> configurationData;

        public FennotraConfiguration(Dictionary<string, string> configurationData)
        {
            // The dictionary is kept by reference, so later changes made to it show through here.
            this.configurationData = configurationData;
        }
        /// <summary>
        /// Returns null for a missing key instead of throwing; a null key still makes ContainsKey
        /// throw ArgumentNullException.
        /// </summary>
        public string this[string key]
        {
            get
            {
                if (configurationData.ContainsKey(key))
                    return configurationData[key];
                return null;
            }
        }

        public string DBServer
        {
            get
            {
                return this["DBServer"];
            }
        }
        public string DBName
        {
            get
            {
                return this["DBName"];
            }
        }
        public string DBUserName
        {
            get
            {
                return this["DBUserName"];
            }
        }

        public string DBPassword
        {
            get
            {
                return this["DBPassword"];
            }
        }

        public string AccountCode
        {
            get
            {
                return this["AccountCode"];
            }
        }
    }
}
