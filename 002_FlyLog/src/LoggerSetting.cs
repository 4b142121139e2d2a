/*
 * Exposes two required configuration sub-elements of type FileSetting, one for user operation logs
 * and one for system logs, each read and written through the ConfigurationElement indexer by its
 * configuration name.
 */
using System.Configuration;

namespace Fly.Log
{
    public class LoggerSetting : ConfigurationElement
    {
        /// <summary>
        /// 操作日志配置信息
        /// </summary>
        [ConfigurationProperty("userLogSetting", IsRequired = true)]
        public FileSetting UserLogSetting
        {
            // Because IsRequired is true, the configuration system rejects a section that omits
            // this element instead of handing back a default.
            get { return (FileSetting)this["userLogSetting"]; }
            set { this["userLogSetting"] = value; }
        }

        /// <summary>
        /// 系统日志配置信息
        /// </summary>
        [ConfigurationProperty("sysLogSetting", IsRequired = true)]
        public FileSetting SysLogSetting
        {
            get { return (FileSetting)this["sysLogSetting"]; }
            set { this["sysLogSetting"] = value; }
        }

    }
}
