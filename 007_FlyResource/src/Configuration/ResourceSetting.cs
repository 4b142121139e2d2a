/*
 * Declares a configuration section holding one nested element whose required "file" attribute
 * names the resource file. Both properties read and write through the base class indexer, using
 * keys that match their attribute names.
 */
using System;
using System.Configuration;

namespace Fly.Resource.Configuration
{
    /// <summary>
    /// 资源配置
    /// </summary>
    public class ResourceSetting : ConfigurationSection
    {
        /// <summary>
        /// 资源文件名
        /// </summary>
        [ConfigurationProperty("resourceFile")]
        public ResourceFile ResourceFile
        {
            get { return (ResourceFile)this["resourceFile"]; }
            set { this["resourceFile"] = value; }
        }
    }

    /// <summary>
    /// 资源文件
    /// </summary>
    public class ResourceFile : ConfigurationElement
    {
        /// <summary>
        /// 资源文件名
        /// </summary>
        [ConfigurationProperty("file", IsKey = true, IsRequired = true)]
        public String File
        {
            // The file key is required, so configuration loading rejects an element that omits it.
            get { return (String)this["file"]; }
            set { this["file"] = value; }
        }
    }
}
