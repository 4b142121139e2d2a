<%@ WebHandler Language="C#" Class="PdfHandler" %>
using System.Web;
using Fly.PDF.BLL;

// Calls PDFBLL's public methods from the query string and writes their result.
public class PdfHandler : IHttpHandler
{
    public bool IsReusable { get { return false; } }

    public void ProcessRequest(HttpContext context)
    {
        var q = context.Request.QueryString;
        var bll = new PDFBLL();
        switch (q["do"])
        {
            case "source":
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.Write(bll.GetPdfSource(q["code"], q["params"]));
                break;
            case "html":
                Pdf(context, bll.ConvertHtmlTextToPagePDF(q["html"]));
                break;
            case "url":
                Pdf(context, bll.ConvertHtmlUrlToAbcPDF(q["url"]));
                break;
            default:
                Pdf(context, bll.GenevatePDF(q["file"], q["code"], q["params"]));
                break;
        }
    }

    static void Pdf(HttpContext context, byte[] pdf)
    {
        if (pdf == null)
        {
            context.Response.StatusCode = 404;
            return;
        }
        context.Response.ContentType = "application/pdf";
        context.Response.BinaryWrite(pdf);
    }
}
