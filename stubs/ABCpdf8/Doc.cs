// Stand-in for the commercial ABCpdf8 renderer (WebSupergoo.ABCpdf8): the Doc members that PDFBLL calls.
// It renders no browser page: the HTML given (or fetched from the URL) is laid into a real PDF by
// stubs/iTextSharp's HTMLWorker, on pages of MediaBox inside the margins that Rect leaves (measured
// from the top of the page when TopDown is set).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;

namespace WebSupergoo.ABCpdf8
{
    /// <summary>
    /// A rectangle in points, set from "left bottom right top" or, for a page, a size name that
    /// iTextSharp's PageSize knows, such as "A4" or "Letter".
    /// </summary>
    public class XRect
    {
        public double Left, Bottom, Right, Top;

        public string String
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", Left, Bottom, Right, Top); }
            set
            {
                string[] parts = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 4)
                {
                    Rectangle page = PageSize.GetRectangle(value);
                    Left = 0; Bottom = 0; Right = page.Width; Top = page.Height;
                    return;
                }
                double[] v = parts.Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                Left = v[0]; Bottom = v[1]; Right = v[2]; Top = v[3];
            }
        }

        public void Inset(double x, double y)
        {
            Left += x; Right -= x; Bottom += y; Top -= y;
        }
    }

    public class XHtmlOptions
    {
        public int ContentCount { get; set; }
        public int RetryCount { get; set; }
        public int Timeout { get; set; }
        public bool UseScript { get; set; }
    }

    public class Doc
    {
        private StringBuilder html = new StringBuilder();

        public Doc()
        {
            MediaBox.String = "A4";
            Rect.String = MediaBox.String;
        }

        public bool TopDown { get; set; }
        public XRect Rect { get; } = new XRect();
        public XRect MediaBox { get; } = new XRect();
        public XHtmlOptions HtmlOptions { get; } = new XHtmlOptions();
        public int Font { get; set; }
        public int Page { get; set; } = 1;

        /// <summary>Fonts are not embedded by this stand-in; the id only lets Font be set.</summary>
        public int AddFont(string name, string language)
        {
            return 1;
        }

        public void SetInfo(int id, string type, string value)
        {
        }

        /// <summary>Adds the HTML to the document; the whole of it flows over as many pages as it needs.</summary>
        public int AddImageHtml(string html, bool paged, int width, bool disableCache)
        {
            this.html.Append(html);
            return 1;
        }

        public int AddImageUrl(string url, bool paged, int width, bool disableCache)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                return AddImageHtml(client.DownloadString(url), paged, width, disableCache);
        }

        /// <summary>The HTML flows on its own, so nothing is ever left to chain.</summary>
        public bool Chainable(int id)
        {
            return false;
        }

        public int AddPage()
        {
            return ++Page;
        }

        public int AddImageToChain(int id)
        {
            return id;
        }

        public void Flatten()
        {
        }

        public byte[] GetData()
        {
            using (var output = new MemoryStream())
            {
                var document = new Document(new Rectangle((float)MediaBox.Left, (float)MediaBox.Bottom, (float)MediaBox.Right, (float)MediaBox.Top));
                // With TopDown the Rect's y values count down from the top edge, which swaps the two margins.
                float above = (float)(MediaBox.Top - Rect.Top), below = (float)(Rect.Bottom - MediaBox.Bottom);
                document.SetMargins((float)(Rect.Left - MediaBox.Left), (float)(MediaBox.Right - Rect.Right), TopDown ? below : above, TopDown ? above : below);
                PdfWriter.GetInstance(document, output);
                document.Open();
                new HTMLWorker(document).Parse(new StringReader(html.ToString()));
                document.Close();
                return output.ToArray();
            }
        }

        public void Clear()
        {
            html = new StringBuilder();
            Page = 1;
        }
    }
}
