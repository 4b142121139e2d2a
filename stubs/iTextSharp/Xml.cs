// Stand-in for iTextSharp 5's XmpWriter and HTMLWorker; each hands on to iTextSharp.LGPLv2.Core.
extern alias lgpl;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text;

namespace iTextSharp.text.xml.xmp
{
    public class XmpWriter
    {
        private readonly lgpl::iTextSharp.text.xml.xmp.XmpWriter inner;

        public XmpWriter(Stream os, Dictionary<string, string> info)
        {
            inner = new lgpl::iTextSharp.text.xml.xmp.XmpWriter(os, ToInfo(info));
        }

        /// <summary>The document info entries in the dictionary type LGPLv2.Core takes.</summary>
        internal static lgpl::System.util.NullValueDictionary<string, string> ToInfo(Dictionary<string, string> info)
        {
            var values = new lgpl::System.util.NullValueDictionary<string, string>();
            foreach (var pair in info) values[pair.Key] = pair.Value;
            return values;
        }

        public void Close() { inner.Close(); }
    }
}

namespace iTextSharp.text.html.simpleparser
{
    public class HTMLWorker
    {
        private readonly lgpl::iTextSharp.text.html.simpleparser.HtmlWorker inner;

        public HTMLWorker(Document document) { inner = new lgpl::iTextSharp.text.html.simpleparser.HtmlWorker(document.Inner); }

        public void Parse(TextReader reader) { inner.Parse(reader); }
    }
}
