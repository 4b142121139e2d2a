/*
 * Writes a single message through log4net to a file chosen on each call from the system or user
 * file settings. Log reconfigures the root logger with a new file appender for the requested log
 * type. It then writes the message at error level through the logger named app, so the message
 * lands in whichever file the most recent Configure call selected.
 */
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Fly.Log
{
    internal class Log4NetHelper
    {
        /// <summary>
        /// Returns an empty string when the log type is neither Sys nor User or its file setting is
        /// absent. Example: an empty folder, name app.log and staticLogFileName true give the base
        /// directory without its trailing backslash, then \app_, the date as yyyyMMdd, then .log.
        /// </summary>
        private static string GetFileName(LoggerSetting setting, LogType logType)
        {
            string fileName = string.Empty;

            FileSetting fileSetting = null;
            switch (logType)
            {
                case LogType.Sys:
                    fileSetting = setting.SysLogSetting;
                    break;
                case LogType.User:
                    fileSetting = setting.UserLogSetting;
                    break;
                default:
                    break;
            }

            if (fileSetting == null)
            {
                return fileName;
            }

            if (fileSetting.StaticLogFileName)
            {
                fileName = string.Format("{0}\\{1}_{2}{3}", string.IsNullOrEmpty(fileSetting.FileFolder) ? AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') : fileSetting.FileFolder.TrimEnd('\\'), Path.GetFileNameWithoutExtension(fileSetting.FileName), DateTime.Now.ToString("yyyyMMdd"), Path.GetExtension(fileSetting.FileName));
            }
            else
            {
                fileName = string.Format("{0}\\{1}", string.IsNullOrEmpty(fileSetting.FileFolder) ? AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') : fileSetting.FileFolder.TrimEnd('\\'), fileSetting.FileName);
            }

            return fileName;
        }

        private static void Configure(LoggerSetting setting, LogType logType)
        {
            // Each line shows the date, the thread, the level padded to five characters, a fixed
            // label and the message.
            PatternLayout layout = new PatternLayout("[%d] [%t] %-5p 提示:- %m %n");

            string fileName = GetFileName(setting, logType);

            FileAppender appender = new FileAppender(layout, fileName);

            // Each call replaces the root logger's appender, so a line goes to this file alone.
            LogManager.GetRepository().ResetConfiguration();
            BasicConfigurator.Configure(appender);
        }

        public static void Log(LoggerSetting setting, string message, LogType logType)
        {
            Configure(setting, logType);
            ILog log = LogManager.GetLogger("app");
            if (log.IsErrorEnabled)
            {
                log.Error(message);
            }
        }
    }
}
