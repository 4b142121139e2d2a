/*
 * Keeps PDF document info as a name-to-value dictionary and can render it as an XMP packet, and
 * PDFSigner reads both forms when signing. The named properties are thin views on dictionary keys.
 * Info and getMetaData return the same dictionary instance, so a change made through any of them
 * shows in the others.
 */
using System.Collections.Generic;
using System.Linq;
using iTextSharp.text.xml.xmp;
using System.IO;
using iTextSharp.text.pdf;

namespace iTextSharpSign
{
    class MetaData
    {

        private Dictionary<string, string> info = new Dictionary<string, string>();

        public MetaData()
        {

        }

        public Dictionary<string, string> Info

        {
            get { return info; }
            set { info = value; }
        }

        public string Author
        {
            // Reading a property whose key was never set throws KeyNotFoundException, while
            // setting it adds or replaces the entry; the same holds for the other named
            // properties.
            get { return info["Author"]; }
            set { info["Author"] = value; }
        }

        public string Title
        {
            get { return info["Title"]; }
            set { info["Title"] = value; }
        }

        public string Subject
        {
            get { return info["Subject"]; }
            set { info["Subject"] = value; }

        }

        public string Keywords
        {
            get { return info["Keywords"]; }
            set { info["Keywords"] = value; }

        }

        public string Producer
        {
            get { return info["Producer"]; }
            set { info["Producer"] = value; }
        }

        public string Creator
        {
            get { return info["Creator"]; }
            set { info["Creator"] = value; }
        }


        public Dictionary<string, string> getMetaData()
        {
            return info;

        }

        public byte[] getStreamedMetaData()
        {

            MemoryStream stream = new MemoryStream();
            XmpWriter writer = new XmpWriter(stream, info);
            // The writer is closed before ToArray so the complete XMP packet is in the stream.
            writer.Close();
            return stream.ToArray();
        }
    }
}
