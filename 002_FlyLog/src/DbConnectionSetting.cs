/*
 * Binds the database connection element of the log configuration section: a required connection
 * string and an optional connection type that DataAccess lower-cases before choosing a provider.
 */
using System.Configuration;

namespace Fly.Log
{
    /// <summary>
    /// 数据库连接设置
    /// </summary>
    public class DbConnectionSetting : ConfigurationElement
    {
        [ConfigurationProperty("connectionString", IsKey = true, IsRequired = true)]
        public string ConnectionString
        {
            get
            {
                return (string)this["connectionString"];
            }
            set
            {
                this["connectionString"] = value;
            }
        }

        [ConfigurationProperty("connectionType", IsRequired = false)]
        public string ConnectionType
        {
            get
            {
                // A missing attribute is reported as an empty string, so the ToLower calls in
                // DataAccess cannot hit null.
                if (this["connectionType"] == null)
                {
                    return string.Empty;
                }
                return (string)this["connectionType"];
            }
            set
            {
                this["connectionType"] = value;
            }
        }
    }
}
