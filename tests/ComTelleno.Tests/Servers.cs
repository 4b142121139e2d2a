/*
 * Two loopback servers that tests start, feed and dispose. One is an HTTP listener that answers
 * any request with whatever byte array is in Body at that moment. The other is an LDAP server
 * process launched with a config written into its own temp folder; its one suffix gets a CRL entry
 * through PutCrl. Both get their port from FreePort. Slapd's constructor returns only once the
 * port accepts connections, so PutCrl can be called right after construction.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Novell.Directory.Ldap;

/// <summary>A loopback HTTP server that answers every GET with the bytes set for it.</summary>
public sealed class CrlHttpServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    /// <summary>
    /// Body is volatile and read once per request into a local, so a test can swap the bytes
    /// between requests and each response still sends one whole array; an empty array gives an
    /// empty response.
    /// </summary>
    public volatile byte[] Body = new byte[0];
    public readonly string Url;

    public CrlHttpServer()
    {
        int port = FreePort();
        Url = "http://127.0.0.1:" + port + "/ca.crl";
        // The prefix covers the whole port, so every path is answered, not only /ca.crl.
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() =>
        {
            // GetContext blocks until a request arrives; once Dispose closes the listener it
            // throws, the catch swallows that, and the background thread ends.
            try
            {
                while (true)
                {
                    var context = listener.GetContext();
                    byte[] body = Body;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
    }

    public static int FreePort()
    {
        // Port 0 lets the OS choose a free loopback port; the listener is stopped before returning
        // so the caller can bind that port itself.
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }

    public void Dispose() { listener.Close(); }
}

/// <summary>Debian's slapd on 127.0.0.1 with a config of its own and one entry, cn=crl.</summary>
public sealed class Slapd : IDisposable
{
    public readonly int Port = CrlHttpServer.FreePort();
    private readonly string dir = Pki.TempDir();
    private readonly Process process;

    public Slapd()
    {
        Directory.CreateDirectory(Path.Combine(dir, "db"));
        string conf = Path.Combine(dir, "slapd.conf");
        File.WriteAllText(conf, string.Join("\n",
            "include /etc/ldap/schema/core.schema",
            "pidfile " + Path.Combine(dir, "slapd.pid"),
            "modulepath /usr/lib/ldap",
            "moduleload back_mdb",
            "database mdb",
            "suffix \"cn=crl\"",
            "rootdn \"cn=admin,cn=crl\"",
            "rootpw secret",
            "directory " + Path.Combine(dir, "db")) + "\n");
        process = Process.Start(new ProcessStartInfo("/usr/sbin/slapd", "-f " + conf + " -h ldap://127.0.0.1:" + Port + "/ -d 0") { UseShellExecute = false });
        // Polls up to 100 times at 100 ms, about ten seconds, opening and closing a TCP
        // connection; the first success returns.
        for (int i = 0; i < 100; i++)
        {
            try { using (new TcpClient("127.0.0.1", Port)) return; }
            catch (SocketException) { Thread.Sleep(100); }
        }
        throw new InvalidOperationException("slapd did not start");
    }

    /// <summary>Writes cn=crl with the CRL in certificateRevocationList;binary.</summary>
    public void PutCrl(byte[] crl)
    {
        var conn = new LdapConnection();
        conn.Connect("127.0.0.1", Port);
        conn.Bind("cn=admin,cn=crl", "secret");
        var attributes = new LdapAttributeSet();
        attributes.Add(new LdapAttribute("objectClass", "cRLDistributionPoint"));
        attributes.Add(new LdapAttribute("cn", "crl"));
        attributes.Add(new LdapAttribute("certificateRevocationList;binary", Signed(crl)));
        conn.Add(new LdapEntry("cn=crl", attributes));
        conn.Disconnect();
    }

    /// <summary>
    /// The LDAP attribute here is given sbyte[]; BlockCopy copies the raw bits, so byte 0x80
    /// becomes -128 and 0xFF becomes -1.
    /// </summary>
    static sbyte[] Signed(byte[] bytes)
    {
        var result = new sbyte[bytes.Length];
        Buffer.BlockCopy(bytes, 0, result, 0, bytes.Length);
        return result;
    }

    public void Dispose()
    {
        // Kill only a live process, then wait for exit before removing the folder that holds its
        // database and pid file.
        if (!process.HasExited) process.Kill();
        process.WaitForExit();
        Directory.Delete(dir, true);
    }
}
