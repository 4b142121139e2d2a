/*
 * Writes system log entries as JSON to the file named by the Sys file setting. The log
 * configuration section is read on every call, and its absence raises an exception before anything
 * is written.
 */
using System;

namespace Fly.Log
{
    /// <summary>
    /// 系统日志管理
    /// </summary>
    public class SysLogManager
    {
        private static LoggerSetting _loggerSetting
        {
            get
            {
                LogConfigurationSection section = (LogConfigurationSection)System.Configuration.ConfigurationManager.GetSection("logConfigurationSectionGroup/logConfigurationSection");
                if (section == null)
                {
                    throw new Exception("日志记录未设置！");
                }

                return section.LoggerSetting;
            }
        }

        public static void Log(Sys_Log sysLog)
        {
            Log4NetHelper.Log(_loggerSetting, Newtonsoft.Json.JsonConvert.SerializeObject(sysLog), LogType.Sys);
        }
    }
}
