/*
 * Maps error codes to message text loaded once from ICADictionary.xml in the Bin folder under the
 * application base directory. The table and its loaded flag are static, so the first instance that
 * needs a message reads the file and every later instance shares the result. Numeric codes are
 * turned into hex before the lookup.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Xml;

namespace Com.Telleno.Raapi.Dictionary
{
    /**
     * 错误代码对应相应的错误信息列表.
     * 
     */
    public class ICADictionary
    {
        #region 初始化错误列表

        private static NameValueCollection errorDictionary = new NameValueCollection();
        private static Boolean init = false;

        private void InitDictionary()
        {
            // The lock and the flag are shared by every instance, as the dictionary is.
            lock (errorDictionary)
            {
                if (init)
                    return;
                String xmlFile = "ICADictionary.xml";
                XmlDocument doc = new XmlDocument();
                String file = AppDomain.CurrentDomain.BaseDirectory + "Bin" + Path.DirectorySeparatorChar + xmlFile;
                doc.Load(file);

                // Each element child of the ICAError root adds its name attribute as key and its
                // value attribute as message; comments and other non-elements are skipped, and Set
                // lets a later duplicate name replace an earlier one.
                XmlNodeList childnodes = doc.SelectSingleNode("ICAError").ChildNodes;

                foreach(XmlNode childnode in childnodes)
                {
                    XmlElement xmle = childnode as XmlElement;

                    if (xmle == null)
                        continue;

                    string name = xmle.GetAttribute("name");
                    string val = xmle.GetAttribute("value");
                    errorDictionary.Set(name, val);
                }


                // Set only after the whole file is read, so a load that throws leaves the flag
                // false and the next lookup tries again.
                init = true;
            }
        }


        #endregion

        /**
         * 根据错误码，返回16进制的错误信息
         * @param errorCode
         * @return
         */
        public String GetHexCode(Int64 errorCode)
        {
            // Negative codes keep only their low 16 bits: -1 becomes 0xFFFF and is returned as
            // "FFFF"; non-negative codes are printed unchanged.
            return (errorCode < 0 ? 0xFFFF & errorCode : errorCode).ToString("X", null).ToUpper();
        }

        public Int64 GetLongCode(String hexCode)
        {
            Int64 l = Convert.ToInt64(hexCode, 16);
            // Maps back to a negative code: "FFFF" parses to 65535, -65535 & 0xFFFF is 1, and the
            // result is -1.
            return -(-l & 0xFFFF);
        }

        /**
         * 根据错误码，返回详细说明
         * @param errorCode
         * @return
         */
        public String GetMessage(Int64 errorCode)
        {
            String result = null;

            if (!init)
            {
                this.InitDictionary();
            }

            //存储的时候，将负的无法识别的错误码做非处理后转成10
            result = (errorCode < 0 ? (0xFFFF & errorCode) : errorCode).ToString();
            Int32 i = Convert.ToInt32(result);//再转成int
            String hex = Convert.ToString(i, 16);//转成16进制
            return GetErrorMessage(hex);
        }

        /**
         * 根据16进制错误码，返回详细说明
         * @param errorCode
         * @return
         */
        public String GetErrorMessage(String hexError)
        {
            if (!init)
            {
                this.InitDictionary();
            }
            String result = errorDictionary.Get(hexError.ToUpper());

            return result == null ? "未指定错误" : result;
        }





    }
}
