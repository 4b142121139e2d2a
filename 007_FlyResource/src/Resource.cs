using Fly.Resource.Configuration;
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Xml;

namespace Fly.Resource
{
    /// <summary>
    /// 资源原型
    /// </summary>
    public class Resource
    {
        private static Resource _instance = null;
        private static readonly object locker = new object();
        private static ConcurrentDictionary<String, String> innerResources = new ConcurrentDictionary<String, String>();

        /// <summary>
        /// 构造函数
        /// </summary>
        private Resource()
        {
        }

        /// <summary>
        /// 静态构造
        /// </summary>
        static Resource()
        {
            // The static constructor runs once per AppDomain before the first member access, so
            // entries are loaded before any GetContent call; an exception here makes the type
            // unusable for the AppDomain's lifetime.
            LoadResource();
        }

        /// <summary>
        /// 获取Resource实例
        /// </summary>
        public static Resource Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (locker)
                    {
                        if (_instance == null)
                            _instance = new Resource();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// 加载资源
        /// </summary>
        private static void LoadResource()
        {
            ResourceSetting setting = (ResourceSetting)ConfigurationManager.GetSection("ResourceSettingGroup/ResourceSetting");
            // Without the section or a file name nothing is loaded and every lookup returns an
            // empty string.
            if (setting != null && setting.ResourceFile != null &&
                !String.IsNullOrEmpty(setting.ResourceFile.File))
            {
                // Leading backslashes are trimmed so the configured path joins onto the base
                // directory, which ends with a separator.
                ReadXml(AppDomain.CurrentDomain.BaseDirectory + setting.ResourceFile.File.TrimStart('\\'));
            }
        }

        /// <summary>
        /// 加载XML
        /// </summary>
        /// <param name="fileName">文件名称</param>
        private static void ReadXml(String fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // The entries are read into a new map that replaces the old one only once the whole
            // file is read, so a failed reload keeps the old entries and lookups never see a
            // partial set.
            ConcurrentDictionary<String, String> resources = new ConcurrentDictionary<String, String>();
            doc.Load(fileName);

            XmlNodeList nodes = doc.SelectNodes(XmlNodeHelper.DATA_NODE);
            foreach (XmlNode node in nodes)
            {
                // A data node without a name or value attribute throws here and stops loading the
                // remaining nodes.
                String key = node.Attributes[XmlNodeHelper.DATA_NAME_ATTR].Value;
                String value = node.Attributes[XmlNodeHelper.DATA_VALUE_ATTR].Value;
                // TryAdd keeps the first entry for a repeated name; later duplicates are ignored.
                resources.TryAdd(key, value);
            }
            innerResources = resources;
        }

        /// <summary>
        /// 获取资源内容
        /// </summary>
        /// <param name="resourceCode">资源代码</param>
        /// <param name="parameters">参数清单</param>
        /// <returns>资源内容</returns>
        public static String GetContent(String resourceCode, params Object[] parameters)
        {
            String value = String.Empty;
            innerResources.TryGetValue(resourceCode, out value);
            // An unknown code yields an empty string; braces in a stored value must match the
            // arguments or String.Format throws.
            return String.Format(value ?? String.Empty, parameters);
        }

        /// <summary>
        /// 重新载入资源
        /// </summary>
        public static void ReloadResource()
        {
            LoadResource();
        }
    }
}
