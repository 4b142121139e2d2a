using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Fly.PDF.BLL;

/// <summary>
/// An ASP.NET application in a folder of its own, hosted in-process by System.Web.Hosting; each call
/// runs PDFBLL inside a request of that application, as a page of it would.
/// </summary>
public class WebHost : MarshalByRefObject
{
    public static WebHost Start(string site)
    {
        string bin = Path.Combine(site, "bin");
        Directory.CreateDirectory(bin);
        foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            File.Copy(file, Path.Combine(bin, Path.GetFileName(file)), true);
        return (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", site);
    }

    public override object InitializeLifetimeService() { return null; }

    /// <summary>Calls a PDFBLL method by name inside a request and returns its result.</summary>
    public object Call(string method, params object[] args)
    {
        var response = new StringWriter();
        HttpContext.Current = new HttpContext(new SimpleWorkerRequest("Default.aspx", "", response));
        try
        {
            return typeof(PDFBLL).GetMethod(method, Array.ConvertAll(args, a => a.GetType())).Invoke(new PDFBLL(), args);
        }
        finally
        {
            HttpContext.Current = null;
        }
    }
}
