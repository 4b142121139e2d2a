/*
 * Holds the two ABCpdf strings that PDFBLL copies into its own settings: a page size name such as
 * "A4" and a drawing rectangle such as "14 14 566 810". The getters are internal, so outside code
 * can set the values but only this assembly can read them.
 */
namespace Fly.PDF.BLL
{
    /// <summary>
    /// PDF模板设置
    /// </summary>
    public  class PDFPageSetting
    {
        string _strPageSize;
       /// <summary>
        /// 纸张大小[A4]{区分大小写}
        /// </summary>
        public string StrPageSize
        {
            internal get
            {
                return _strPageSize;
            }
            set
            {
                _strPageSize = value;
            }
        }

        string _strRect;
        /// <summary>
        /// 页面四周空白大小设置[14 14 566 810]
        /// </summary>
        public string StrRect
        {
            internal get
            {
                return _strRect;
            }
            set
            {
                _strRect = value;
            }
        } 
    }
}
