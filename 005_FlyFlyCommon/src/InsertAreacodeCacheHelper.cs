/*
 * Holds one area code for the whole process, read from the Area app setting when GetInstance first
 * runs; setting Areacode later changes the value every caller sees.
 */
using System.Configuration;

namespace Fly.FlyCommon
{
    public class InsertAreacodeCacheHelper
    {
        private static readonly object lockFlag = new object();//线程锁定对象

        /// <summary>
        /// 获取或设置地区码
        /// </summary>
        public string Areacode
        {
            get { return areacode; }

            set { areacode = value; }
        }

        private string areacode = string.Empty;

        /// <summary>
        /// 构造函数
        /// </summary>
        private InsertAreacodeCacheHelper()
        {
            // A missing Area key gives null here, replacing the empty-string default.
            areacode = ConfigurationManager.AppSettings["Area"];
        }

        /// <summary>
        /// 活动一个该实体实例。
        /// </summary>
        /// <returns>活动的实体实例。</returns>
        private static InsertAreacodeCacheHelper instance = null;
        public static InsertAreacodeCacheHelper GetInstance()
        {
            if (instance == null)
            {
                lock (lockFlag)
                {
                    // The second check under the lock stops two threads that both saw null from
                    // building two instances.
                    if (instance == null)
                    {
                        instance = new InsertAreacodeCacheHelper();
                    }
                }
            }
            return instance;
        }
    }
}
