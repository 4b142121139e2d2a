/*
 * Main creates the application's domain and then answers each HttpListener request on a pool
 * thread. It passes the request's path and query across to Process in that domain and copies back
 * the status, the content type and the body. Process drives HttpRuntime with a WorkerRequest that
 * gathers the response in memory and signals when the request has ended, so Process can block
 * until the whole body is in.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Hosting;

// Serves the ASP.NET application in the given folder on 127.0.0.1 through System.Web.Hosting, as xsp4
// would: Debian's xsp4 4.2 cannot start on Mono 6.8 (it needs TLS types that Mono.Security dropped).
// Usage: mono Host.exe <application folder> <port>
public class Program : MarshalByRefObject
{
    static void Main(string[] args)
    {
        string root = Path.GetFullPath(args[0]);
        // CreateApplicationHost builds a Program inside the new application domain and returns a
        // proxy, which is why Program derives from MarshalByRefObject.
        var app = (Program)ApplicationHost.CreateApplicationHost(typeof(Program), "/", root);
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[1] + "/");
        listener.Start();
        Console.WriteLine("Serving " + root + " on http://127.0.0.1:" + args[1] + "/");
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            // Each request runs on a pool thread, so a slow page does not hold up the accept loop.
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                string contentType;
                int status;
                // The leading slash and question mark are stripped because SimpleWorkerRequest
                // expects a page path relative to the application and a bare query string.
                byte[] body = app.Process(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), out status, out contentType);
                try
                {
                    context.Response.StatusCode = status;
                    context.Response.ContentType = contentType;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception e) when (e is IOException || e is HttpListenerException)
                {
                    // The client hung up before its answer was written: that answer is dropped.
                    context.Response.Abort();
                }
            });
        }
    }

    /// <summary>
    /// Returning null gives the proxy an unlimited lease, so the cross-domain object is not
    /// reclaimed while the server sits idle.
    /// </summary>
    public override object InitializeLifetimeService() { return null; }

    /// <summary>Runs one request through the application, inside its own domain.</summary>
    public byte[] Process(string page, string query, out int status, out string contentType)
    {
        var body = new MemoryStream();
        var request = new WorkerRequest(page, query, body);
        HttpRuntime.ProcessRequest(request);
        // ProcessRequest can finish asynchronously, so the wait lasts until EndOfRequest sets
        // Done.
        request.Done.WaitOne();
        status = request.Status;
        // Falls back to text/html when the application sent no Content-Type header.
        contentType = request.ContentType ?? "text/html";
        return body.ToArray();
    }

    private class WorkerRequest : SimpleWorkerRequest
    {
        public readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);
        public int Status = 200;
        public string ContentType;

        private readonly Stream body;

        /// <summary>
        /// TextWriter.Null is passed because the overrides below send the body to the stream
        /// instead of the base class's writer.
        /// </summary>
        public WorkerRequest(string page, string query, Stream body) : base(page, query, TextWriter.Null) { this.body = body; }

        public override void SendResponseFromMemory(byte[] data, int length) { body.Write(data, 0, length); }

        /// <summary>
        /// Only the numeric code is kept, and the description is dropped.
        /// </summary>
        public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }

        public override void SendKnownResponseHeader(int index, string value)
        {
            // Content-Type can arrive as a known header index or by name, so both overrides
            // capture it.
            if (index == HeaderContentType) ContentType = value;
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) ContentType = value;
        }

        public override void EndOfRequest() { Done.Set(); }
    }
}
