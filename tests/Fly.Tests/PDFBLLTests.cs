/*
 * Integration tests for PDFBLL, run inside an in-process ASP.NET application through WebHost. The
 * Site fixture is shared by every test in the class. It builds a temp web root holding a
 * Web.config with fileUrl, a Temp.xml mapping function codes to templates and titles, a receipt
 * template and a pfx file. It then starts the host and a second listener that serves one fixed
 * page for the URL-based conversions. Tests call PDFBLL methods by name through Host.Call. They
 * inspect the returned bytes with the iTextSharp build under the lgpl alias, checking page
 * content, signatures and page size.
 */
extern alias lgpl;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Fly.PDF.BLL;
using Xunit;

public class PDFBLLTests : IClassFixture<PDFBLLTests.Site>
{
    public class Site : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "fly-site-" + Guid.NewGuid().ToString("N"));
        public readonly WebHost Host;
        public readonly HttpListener Pages = new HttpListener();
        public readonly string PageUrl;

        public Site()
        {
            Directory.CreateDirectory(Path.Combine(Root, "templates"));
            Directory.CreateDirectory(Path.Combine(Root, "pfx"));
            File.WriteAllText(Path.Combine(Root, "Web.config"),
                "<configuration><appSettings><add key=\"fileUrl\" value=\"~/files/\" /></appSettings></configuration>");
            // R1 names the receipt template and the title later seen as the signature reason; R2
            // has an empty File, used to check that a code without a template gives null.
            File.WriteAllText(Path.Combine(Root, "templates", "Temp.xml"),
                "<FuncCodes><FuncCode Code=\"R1\" File=\"templates/receipt.html\" Title=\"Receipt issued\" />" +
                "<FuncCode Code=\"R2\" File=\"\" Title=\"No file\" /></FuncCodes>");
            File.WriteAllText(Path.Combine(Root, "templates", "receipt.html"),
                "<html><body><p>Receipt for $Name</p><p>Amount $Amount</p></body></html>", Encoding.UTF8);
            // The pfx is copied from the test output folder into the site's pfx folder under the
            // name bm.pfx.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "signer.pfx"), Path.Combine(Root, "pfx", "bm.pfx"));
            Host = WebHost.Start(Root);

            // Random.Next(20000) yields 0 to 19999, so the port falls between 20000 and 39999.
            int port = 20000 + new Random().Next(20000);
            PageUrl = "http://127.0.0.1:" + port + "/page.html";
            Pages.Prefixes.Add("http://127.0.0.1:" + port + "/");
            Pages.Start();
            new Thread(() =>
            {
                // Close in Dispose makes GetContext throw one of the caught exceptions.
                // IsListening is then false and the loop ends.
                while (Pages.IsListening)
                {
                    try
                    {
                        var context = Pages.GetContext();
                        byte[] body = Encoding.UTF8.GetBytes("<html><body><p>Fetched page text</p></body></html>");
                        context.Response.ContentType = "text/html; charset=utf-8";
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                    catch (HttpListenerException) { }
                    catch (ObjectDisposedException) { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            Pages.Close();
            // An IOException while deleting the folder is ignored, so teardown does not fail the
            // test class.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    private readonly Site site;

    public PDFBLLTests(Site site) { this.site = site; }

    /// <summary>
    /// Concatenates each page's raw content stream, with pages numbered from 1. ASCII decoding
    /// keeps literal text operands readable, so tests can search them for words.
    /// </summary>
    static string PageText(byte[] pdf)
    {
        var reader = new lgpl::iTextSharp.text.pdf.PdfReader(pdf);
        var text = new StringBuilder();
        for (int i = 1; i <= reader.NumberOfPages; i++)
            text.Append(Encoding.ASCII.GetString(reader.GetPageContent(i)));
        return text.ToString();
    }

    [Fact]
    public void GeneratesASignedPdfAndReturnsTheSavedFileLater()
    {
        // The JSON maps template placeholders such as $Name to their values.
        byte[] pdf = (byte[])site.Host.Call("GenevatePDF", "r1.pdf", "R1", "{\"$Name\":\"Ann\",\"$Amount\":\"12.50\"}");
        string saved = Path.Combine(site.Root, "files", "R1", "r1.pdf");
        // The returned bytes equal the file saved under files/R1/r1.pdf, which follows the fileUrl
        // of ~/files/ and the function code.
        Assert.Equal(File.ReadAllBytes(saved), pdf);
        Assert.Contains("Receipt for Ann", PageText(pdf));

        var reader = new lgpl::iTextSharp.text.pdf.PdfReader(pdf);
        string name = reader.AcroFields.GetSignatureNames()[0];
        var pkcs7 = reader.AcroFields.VerifySignature(name);
        Assert.True(pkcs7.Verify());
        Assert.True(reader.AcroFields.SignatureCoversWholeDocument(name));
        // The reason matches R1's Title in Temp.xml.
        Assert.Equal("Receipt issued", pkcs7.Reason);

        // A second call with the same name and different data returns the first PDF byte for byte.
        // The saved file is returned rather than built again.
        byte[] again = (byte[])site.Host.Call("GenevatePDF", "r1.pdf", "R1", "{\"$Name\":\"Other\"}");
        Assert.Equal(pdf, again);
    }

    [Fact]
    public void GivesNothingForUnknownCodesAndEmptyArguments()
    {
        // An unknown code, empty JSON and a code with an empty File each give null.
        Assert.Null(site.Host.Call("GenevatePDF", "x.pdf", "NOPE", "{\"$Name\":\"Ann\"}"));
        Assert.Null(site.Host.Call("GenevatePDF", "x.pdf", "R1", ""));
        Assert.Null(site.Host.Call("GetPdfSource", "R2", "{}"));
        // A name that leaves the folder of saved files gives nothing.
        Assert.Null(site.Host.Call("GenevatePDF", "../../templates/receipt.html", "R1", "{}"));
        // A code that climbs out of the files folder also gives null.
        Assert.Null(site.Host.Call("GenevatePDF", "receipt.html", "../templates", "{}"));
    }

    [Fact]
    public void FillsTheTemplateWithEscapedValues()
    {
        // The value is trimmed and HTML-escaped. That is why exactly one space precedes it and
        // "</p>" follows it directly.
        string html = (string)site.Host.Call("GetPdfSource", "R1", "{\"$Name\":\" <b>A&B</b> \",\"$Unused\":\"x\"}");
        Assert.Contains("Receipt for &lt;b&gt;A&amp;B&lt;/b&gt;</p>", html);
        // $Amount has no value in the JSON and stays as literal text; the unused key is ignored.
        Assert.Contains("Amount $Amount", html);
    }

    [Fact]
    public void RendersHtmlTextThroughTheRenderer()
    {
        byte[] pdf = (byte[])site.Host.Call("ConvertHtmlTextToPagePDF", "<p>Rendered text</p>");
        Assert.Contains("Rendered text", PageText(pdf));
        var box = new lgpl::iTextSharp.text.pdf.PdfReader(pdf).GetPageSize(1);
        // 595 points is the width of an A4 page.
        Assert.Equal(595, box.Width);
        Assert.Null(site.Host.Call("ConvertHtmlTextToPagePDF", ""));
    }

    [Fact]
    public void RendersPagesFetchedOverHttp()
    {
        // Each of the three URL-based converters fetches the page from the fixture's listener.
        Assert.Contains("Fetched page text", PageText((byte[])site.Host.Call("ConvertHtmlItextToAbcPDF", site.PageUrl)));
        Assert.Contains("Fetched page text", PageText((byte[])site.Host.Call("ConvertHtmlUrlToAbcPDF", site.PageUrl)));
        Assert.Contains("Fetched page text", PageText((byte[])site.Host.Call("ConvertHtmlItextToPDFNew", site.PageUrl)));
    }

    [Fact]
    public void TheObsoleteITextFormsGiveAPdf()
    {
        Assert.Contains("Old form", PageText((byte[])site.Host.Call("ConvertHtmlItextToPDF", "<p>Old form</p>")));
        byte[] paged = (byte[])site.Host.Call("GenevatePagingPDF", "p.pdf", "R1", "{\"$Name\":\"Bea\"}");
        Assert.Contains("Receipt for Bea", PageText(paged));
    }

    [Fact]
    public void ConvertsBetweenTextAndHtml()
    {
        // ToHtml escapes &, <, > and double quotes and turns a newline into "<br />". ToTXT
        // reverses this and also accepts "<br/>" without the space.
        Assert.Equal("a &lt;b&gt; &amp; &quot;c&quot;<br />d", PDFBLL.ToHtml("a <b> & \"c\"\nd"));
        Assert.Equal("a <b> & \"c\"\nd", PDFBLL.ToTXT("a &lt;b&gt; &amp; &quot;c&quot;<br/>d"));
        Assert.Null(PDFBLL.ToHtml(null));
    }

    [Fact]
    public void UnicodeFontFactoryLoadsTheCjkFont()
    {
        var font = new UnicodeFontFactory().GetFont("any", "", false, 12, 0, null, true);
        // Hyphens are removed from the PostScript name before the CJK family name is searched for.
        Assert.Contains("WenQuanYi", font.BaseFont.PostscriptFontName.Replace("-", ""));
    }
}
