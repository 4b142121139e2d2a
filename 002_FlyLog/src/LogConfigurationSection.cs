/*
 * Maps a configuration section holding two child elements, dbConnectionSetting and loggerSetting,
 * onto typed properties backed by the base ConfigurationSection property bag.
 */
using System.Configuration;

namespace Fly.Log
{
    public class LogConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("dbConnectionSetting")]
        public DbConnectionSetting DbConnectionSetting
        {
            get
            {
                // The indexer key must match the ConfigurationProperty name above, since both
                // refer to the same property.
                return (DbConnectionSetting)base["dbConnectionSetting"];
            }
            set
            {
                base["dbConnectionSetting"] = value;
            }
        }

        [ConfigurationProperty("loggerSetting")]
        public LoggerSetting LoggerSetting
        {
            get
            {
                return (LoggerSetting)base["loggerSetting"];
            }
            set
            {
                base["loggerSetting"] = value;
            }
        }
    }
}
