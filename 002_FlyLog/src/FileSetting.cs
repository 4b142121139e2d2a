/*
 * Binds one log file element: the folder, the file name and whether the name gets a date suffix.
 * Log4NetHelper.GetFileName combines them and uses the application base directory when the folder
 * is empty.
 */
using System.Configuration;

namespace Fly.Log
{
    public class FileSetting : ConfigurationElement
    {
        [ConfigurationProperty("fileFolder", IsKey = true,IsRequired = false)]
        public string FileFolder
        {
            get
            {
                return (string)this["fileFolder"];
            }
            set
            {
                this["fileFolder"] = value;
            }
        }

        [ConfigurationProperty("fileName", IsKey = true, IsRequired = true)]
        public string FileName
        {
            get
            {
                return (string)this["fileName"];
            }
            set
            {
                this["fileName"] = value;
            }
        }

        /// <summary>
        /// Defaults to false; when true, GetFileName inserts the current date as yyyyMMdd before
        /// the extension, which gives one file per day.
        /// </summary>
        [ConfigurationProperty("staticLogFileName", IsKey = true, IsRequired = false, DefaultValue = false)]
        public bool StaticLogFileName
        {
            get
            {
                return (bool)this["staticLogFileName"];
            }
            set
            {
                this["staticLogFileName"] = value;
            }
        }
    }
}
