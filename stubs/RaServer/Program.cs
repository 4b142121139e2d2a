// Stand-in for the RA server that 004's RaCertManagerImpl talks to: a loopback console program that
// reads and writes the project's own serviceframe packets (version 1.2), keeps its records in
// memory, issues certificates with a CA key made at start and answers each OPERATION with the
// fields the client reads. Usage: mono RaServer.exe <port> <accountHash> [characterEncoding]
// Values are read and written in the character encoding given (the system default without one).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Com.Telleno.Serviceframe;
using Com.Telleno.Svm;
using Com.Telleno.Util;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;

public class RaServer
{
    // Status codes, named in 004's ICADictionary.xml.
    const int MissingField = 0xA002, UnknownAccount = 0xA003, UnknownPin = 0xA004, WrongChallenge = 0xA005,
        BadRequest = 0xA006, UnknownCert = 0xA007, BadSignature = 0xA008, Unsupported = 0xA009, Waiting = 0xA115;

    class RaError : Exception
    {
        public readonly int Status;
        public RaError(int status, string message) : base(message) { Status = status; }
    }

    /// <summary>One user with the request and, once issued, the certificate.</summary>
    class Record
    {
        public int UserId;
        public NameValueCollection Fields = new NameValueCollection();
        public X509Certificate Cert;
    }

    static readonly SecureRandom Random = new SecureRandom();
    static Encoding Charset = Encoding.Default;
    readonly string accountHash;
    readonly AsymmetricCipherKeyPair caKeys;
    readonly X509Certificate caCert;
    readonly List<Record> records = new List<Record>();
    long nextSerial = 0x1001;

    public RaServer(string accountHash)
    {
        this.accountHash = accountHash;
        var generator = new RsaKeyPairGenerator();
        generator.Init(new KeyGenerationParameters(Random, 2048));
        caKeys = generator.GenerateKeyPair();
        var name = new X509Name("CN=RA Stand-in CA,OU=Certificates,O=Security");
        caCert = Issue(name, name, BigInteger.One, caKeys.Public, 3650, true);
    }

    static void Main(string[] args)
    {
        var server = new RaServer(args[1]);
        if (args.Length > 2) Charset = Encoding.GetEncoding(args[2]);
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("RA stand-in listening on 127.0.0.1:" + args[0]);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => server.Serve(client)) { IsBackground = true }.Start();
        }
    }

    /// <summary>Answers requests on one connection until the client closes it.</summary>
    void Serve(TcpClient client)
    {
        using (client)
        {
            Stream stream = client.GetStream();
            while (true)
            {
                DataPacket request;
                try { request = DataPacket.GetInstance(stream, false); }
                catch (IOException) { return; }
                var input = new NameValueCollection();
                foreach (NameValuePair pair in ToList(request.NVRepository))
                    input[pair.Name] = pair.GetValue().Length == 0 ? null : Charset.GetString(pair.GetValue());
                var reply = new DataPacket(ServiceFrameProtocolVersion.VERSION_1_2);
                try
                {
                    lock (records) reply.Status = Answer(input, reply.NVRepository);
                }
                catch (RaError e)
                {
                    reply = new DataPacket(ServiceFrameProtocolVersion.VERSION_1_2) { Status = e.Status };
                    Console.WriteLine(input["OPERATION"] + ": " + e.Message);
                }
                reply.Serialize(stream);
            }
        }
    }

    static IEnumerable<NameValuePair> ToList(NVRepository repository)
    {
        for (int i = 0; i < repository.Size(); i++) yield return repository.ElementAt(i);
    }

    static string Required(NameValueCollection input, string name)
    {
        string value = input[name];
        if (string.IsNullOrEmpty(value)) throw new RaError(MissingField, "missing " + name);
        return value;
    }

    int Answer(NameValueCollection input, NVRepository output)
    {
        string operation = Required(input, "OPERATION");
        if (Required(input, "ACCOUNT_HASH") != accountHash)
            throw new RaError(UnknownAccount, "unknown account hash");
        switch (operation)
        {
            case "EEEnroll": return Enroll(input);
            case "EEPickup": return Pickup(input, output);
            case "EERenewal": return Renew(input, output);
            case "EERevoke": return Revoke(input, output);
            case "Query": return Query(input, output);
            case "EEDownloadCA": return DownloadCA(output);
            case "EEDownloadCRL": return DownloadCRL(output);
        }
        throw new RaError(Unsupported, "unknown operation " + operation);
    }

    /// <summary>Keeps the request as a pending record with a PIN to pick it up with.</summary>
    int Enroll(NameValueCollection input)
    {
        Required(input, "USER_NAME");
        Required(input, "USER_EMAIL");
        Required(input, "CERT_REQ_CHALLENGE");
        if (input["KEYMODE"] == "ENROLL") ReadRequest(Required(input, "CERT_REQ_BUF"));
        var record = new Record { UserId = records.Count + 1 };
        foreach (string name in input.AllKeys.Where(n => n.StartsWith("USER_") || n.StartsWith("CERT_REQ_") || n == "KEYMODE"))
            record.Fields[name] = input[name];
        record.Fields["USER_ID"] = record.UserId.ToString();
        record.Fields["ACCOUNT_ID"] = "1";
        record.Fields["CERT_ID"] = record.UserId.ToString();
        record.Fields["CERT_STATUS"] = "PENDING";
        record.Fields["CERT_REQ_DATE"] = DateUtils.GetLongDateString(DateTime.Now);
        record.Fields["CERT_PIN"] = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpper();
        records.Add(record);
        return Waiting;
    }

    /// <summary>Issues the pending record's certificate, from the request kept (ENROLL) or sent now (DOWNLOAD).</summary>
    int Pickup(NameValueCollection input, NVRepository output)
    {
        string pin = Required(input, "CERT_PIN");
        Record record = records.FirstOrDefault(r => r.Fields["CERT_PIN"] == pin && r.Fields["CERT_STATUS"] == "PENDING");
        if (record == null) throw new RaError(UnknownPin, "no pending request for the PIN");
        string request = record.Fields["CERT_REQ_BUF"];
        if (input["KEYMODE"] == "DOWNLOAD")
        {
            if (Required(input, "CERT_REQ_CHALLENGE") != record.Fields["CERT_REQ_CHALLENGE"])
                throw new RaError(WrongChallenge, "challenge does not match");
            request = Required(input, "CERT_REQ_BUF");
        }
        if (string.IsNullOrEmpty(request)) throw new RaError(MissingField, "missing CERT_REQ_BUF");
        IssueFor(record, ReadRequest(request));
        record.Fields["CERT_REQ_BUF"] = request;
        WritePickup(record, output);
        return 0;
    }

    /// <summary>Issues a new certificate for the owner of ORIG_CERT, whose signature over the new request it checks.</summary>
    int Renew(NameValueCollection input, NVRepository output)
    {
        string serial = Required(input, "ORIG_CERT_SERIALNUMBER");
        string request = Required(input, "CERT_REQ_BUF");
        byte[] original = Convert.FromBase64String(Required(input, "ORIG_CERT"));
        Record old = FindValid(serial);
        if (!old.Cert.GetEncoded().SequenceEqual(original))
            throw new RaError(BadSignature, "ORIG_CERT is not the certificate with that serial number");
        try
        {
            var signer = SVM.VerifySignature(request, Required(input, "PKCSINFORMATION"));
            if (!signer.GetRawCertData().SequenceEqual(original)) throw new RaError(BadSignature, "signed by another certificate");
        }
        catch (Exception e) when (!(e is RaError))
        {
            throw new RaError(BadSignature, "PKCSINFORMATION does not verify: " + e.Message);
        }
        var record = new Record { UserId = old.UserId, Fields = new NameValueCollection(old.Fields) };
        records.Add(record);
        record.Fields["CERT_ID"] = records.Count.ToString();
        record.Fields["CERT_RENEWAL_PREV_ID"] = old.Fields["CERT_ID"];
        record.Fields["CERT_RENEWAL_DATE"] = DateUtils.GetLongDateString(DateTime.Now);
        old.Fields["CERT_RENEWAL_NEXT_ID"] = record.Fields["CERT_ID"];
        IssueFor(record, ReadRequest(request));
        record.Fields["CERT_REQ_BUF"] = request;
        WritePickup(record, output);
        return 0;
    }

    /// <summary>Revokes a valid certificate when the challenge given at enrolment matches.</summary>
    int Revoke(NameValueCollection input, NVRepository output)
    {
        Record record = FindValid(Required(input, "CERT_SERIALNUMBER"));
        if (input["CERT_REQ_CHALLENGE"] != record.Fields["CERT_REQ_CHALLENGE"])
            throw new RaError(WrongChallenge, "challenge does not match");
        record.Fields["CERT_STATUS"] = "REVOKE";
        record.Fields["CERT_REVOKE_DATE"] = DateUtils.GetLongDateString(DateTime.Now);
        record.Fields["CERT_REVOKE_REASON"] = input["CERT_REVOKE_REASON"] ?? "";
        Write(output, record.Fields, "CERT_REVOKE_DATE", "CERT_SERIALNUMBER", "CERT_REVOKE_REASON");
        return 0;
    }

    Record FindValid(string serial)
    {
        Record record = records.FirstOrDefault(r => r.Cert != null && r.Fields["CERT_SERIALNUMBER"] == CertUtils.GetICAValidSerialNumber(serial));
        if (record == null || record.Fields["CERT_STATUS"] != "VALID") throw new RaError(UnknownCert, "no valid certificate " + serial);
        return record;
    }

    /// <summary>The query templates the client names, over the records held.</summary>
    int Query(NameValueCollection input, NVRepository output)
    {
        string template = Required(input, "SQL_TEMPLATE_FILENAME");
        IEnumerable<Record> mine = records.Where(r => r.Cert != null || template == "UserCertQueryAll");
        switch (template)
        {
            case "caCheckCertAccount":
            case "ra_UserCertDetail":
                string serial = CertUtils.GetICAValidSerialNumber(Required(input, "CERT_SERIALNUMBER"));
                Record found = mine.FirstOrDefault(r => r.Fields["CERT_SERIALNUMBER"] == serial
                    && (template == "caCheckCertAccount" || r.Fields["USER_ID"] == input["USER_ID"]));
                if (found != null)
                {
                    if (template == "caCheckCertAccount") Write(output, found.Fields, "USER_ID");
                    else Write(output, found.Fields, found.Fields.AllKeys);
                }
                WriteSql(output, found == null ? 0 : 1, 0);
                return 0;
            case "UserCertQueryAll":
                // Every USER_* or CERT_STATUS field sent is a filter that must match exactly.
                string[] filters = input.AllKeys.Where(n => n.StartsWith("USER_") || n == "CERT_STATUS").ToArray();
                List<Record> matches = mine.Where(r => filters.All(f => r.Fields[f] == input[f])).ToList();
                string first = Required(input, "NEXT_RESULT_TAG"), last = Required(input, "TOTAL_TAG");
                int start = int.Parse(input["SQL_RECORDS_INDEX"] ?? "0");
                int count = int.Parse(input["SQL_WANTTOGET_RECORDS"] ?? "20");
                List<Record> page = matches.Skip(start).Take(count).ToList();
                foreach (Record record in page)
                {
                    output.Add(Pair(first, record.Fields[first] ?? ""));
                    Write(output, record.Fields, record.Fields.AllKeys.Where(n => n != first && n != last).ToArray());
                    output.Add(Pair(last, matches.Count.ToString()));
                }
                WriteSql(output, page.Count, start);
                return 0;
        }
        throw new RaError(Unsupported, "unknown query template " + template);
    }

    static void WriteSql(NVRepository output, int count, int index)
    {
        output.Add(Pair("SQL_RECORDS_COUNT", count.ToString()));
        output.Add(Pair("SQL_RECORDS_INDEX", index.ToString()));
        output.Add(Pair("SQL_SCRIPT_RUNTIME", "0"));
    }

    int DownloadCA(NVRepository output)
    {
        var fields = new NameValueCollection();
        fields["CA_CERT_BUF"] = Convert.ToBase64String(caCert.GetEncoded());
        fields["CA_CERT_BUF_P7"] = P7(caCert);
        fields["CA_NAME"] = CertUtils.GetCertAlias(caCert);
        var names = CertUtils.GetSubjectNames(caCert);
        fields["CA_ORGANIZATION"] = names.GetItem("O");
        fields["CA_ORGUNIT"] = names.GetItem("OU");
        fields["CA_SERIALNUMBER"] = CertUtils.GetICAValidSerialNumber(caCert.SerialNumber.ToString(16));
        fields["CA_NOT_BEFORE"] = DateUtils.GetLongDateString(caCert.NotBefore.ToLocalTime());
        fields["CA_NOT_AFTER"] = DateUtils.GetLongDateString(caCert.NotAfter.ToLocalTime());
        fields["CA_ISSUER_DN"] = caCert.IssuerDN.ToString();
        fields["CA_ISSUER_HASH_MD5"] = CipherUtils.Md5(caCert.IssuerDN.ToString());
        fields["CA_SUBJECT_DN"] = caCert.SubjectDN.ToString();
        fields["CA_SUBJECT_HASH_MD5"] = CipherUtils.Md5(caCert.SubjectDN.ToString());
        fields["CA_SUBJECT_HASH_SHA1"] = CipherUtils.Sha1(caCert.SubjectDN.ToString());
        Write(output, fields, fields.AllKeys);
        return 0;
    }

    /// <summary>A CRL of this CA listing every revoked serial, valid for a day.</summary>
    int DownloadCRL(NVRepository output)
    {
        var generator = new X509V2CrlGenerator();
        generator.SetIssuerDN(caCert.SubjectDN);
        DateTime now = DateTime.UtcNow;
        generator.SetThisUpdate(now);
        generator.SetNextUpdate(now.AddDays(1));
        List<Record> revoked = records.Where(r => r.Fields["CERT_STATUS"] == "REVOKE").ToList();
        foreach (Record record in revoked)
            generator.AddCrlEntry(record.Cert.SerialNumber, now, CrlReason.Unspecified);
        X509Crl crl = generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", caKeys.Private, Random));
        var fields = new NameValueCollection();
        fields["CRL_BUF"] = Convert.ToBase64String(crl.GetEncoded());
        fields["CA_NAME"] = CertUtils.GetCertAlias(caCert);
        fields["CA_SERIALNUMBER"] = CertUtils.GetICAValidSerialNumber(caCert.SerialNumber.ToString(16));
        fields["CRL_LASTUPDATE"] = DateUtils.GetLongDateString(crl.ThisUpdate.ToLocalTime());
        fields["CRL_NEXTUPDATE"] = DateUtils.GetLongDateString(crl.NextUpdate.Value.ToLocalTime());
        fields["CRL_VERSION"] = crl.Version.ToString();
        fields["REVOKE_ID_END"] = revoked.Count.ToString();
        Write(output, fields, fields.AllKeys);
        return 0;
    }

    static Pkcs10CertificationRequest ReadRequest(string base64)
    {
        try
        {
            var request = new Pkcs10CertificationRequest(Convert.FromBase64String(base64));
            if (request.Verify()) return request;
        }
        catch (Exception) { }
        throw new RaError(BadRequest, "CERT_REQ_BUF is not a valid PKCS#10 request");
    }

    /// <summary>Issues a year's certificate for the record's user fields and the request's key.</summary>
    void IssueFor(Record record, Pkcs10CertificationRequest request)
    {
        var subject = new List<string> { "CN=" + record.Fields["USER_NAME"] };
        if (record.Fields["USER_ORGUNIT"] != null) subject.Add("OU=" + record.Fields["USER_ORGUNIT"]);
        if (record.Fields["USER_ORGANIZATION"] != null) subject.Add("O=" + record.Fields["USER_ORGANIZATION"]);
        if (record.Fields["USER_COUNTRY"] != null) subject.Add("C=" + record.Fields["USER_COUNTRY"]);
        subject.Add("E=" + record.Fields["USER_EMAIL"]);
        var cert = Issue(caCert.SubjectDN, new X509Name(string.Join(",", subject)), BigInteger.ValueOf(nextSerial++), request.GetPublicKey(), 365, false);
        string now = DateUtils.GetLongDateString(DateTime.Now);
        record.Cert = cert;
        record.Fields["CERT_STATUS"] = "VALID";
        record.Fields["CERT_APPROVE_DATE"] = now;
        record.Fields["CERT_SIGN_DATE"] = now;
        record.Fields["CERT_SERIALNUMBER"] = CertUtils.GetICAValidSerialNumber(cert.SerialNumber.ToString(16));
        record.Fields["CERT_NOTBEFORE"] = DateUtils.GetLongDateString(cert.NotBefore.ToLocalTime());
        record.Fields["CERT_NOTAFTER"] = DateUtils.GetLongDateString(cert.NotAfter.ToLocalTime());
        record.Fields["CERT_ISSUER_DN"] = cert.IssuerDN.ToString();
        record.Fields["CERT_ISSUER_HASH_MD5"] = CipherUtils.Md5(cert.IssuerDN.ToString());
        record.Fields["CERT_SUBJECT_DN"] = cert.SubjectDN.ToString();
        record.Fields["CERT_SUBJECT_HASH_MD5"] = CipherUtils.Md5(cert.SubjectDN.ToString());
        record.Fields["CERT_SIGN_BUF"] = Convert.ToBase64String(cert.GetEncoded());
        record.Fields["CERT_SIGN_BUF_P7"] = P7(cert);
    }

    X509Certificate Issue(X509Name issuer, X509Name subject, BigInteger serial, AsymmetricKeyParameter key, int days, bool ca)
    {
        var generator = new X509V3CertificateGenerator();
        generator.SetSerialNumber(serial);
        generator.SetIssuerDN(issuer);
        generator.SetSubjectDN(subject);
        generator.SetNotBefore(DateTime.UtcNow.AddMinutes(-5));
        generator.SetNotAfter(DateTime.UtcNow.AddDays(days));
        generator.SetPublicKey(key);
        generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(ca));
        return generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", caKeys.Private, Random));
    }

    /// <summary>A certs-only PKCS#7 holding the certificate and this CA, base64.</summary>
    string P7(X509Certificate cert)
    {
        var generator = new CmsSignedDataGenerator();
        generator.AddCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new[] { cert, caCert }.Distinct().ToList())));
        return Convert.ToBase64String(generator.Generate(new CmsProcessableByteArray(new byte[0]), false).GetEncoded());
    }

    void WritePickup(Record record, NVRepository output)
    {
        Write(output, record.Fields, "CERT_APPROVE_DATE", "CERT_ISSUER_DN", "CERT_ISSUER_HASH_MD5", "CERT_SUBJECT_DN",
            "CERT_SUBJECT_HASH_MD5", "CERT_NOTBEFORE", "CERT_NOTAFTER", "CERT_REQ_DATE", "CERT_SERIALNUMBER",
            "CERT_SIGN_BUF", "CERT_SIGN_BUF_P7", "CERT_SIGN_DATE");
    }

    static void Write(NVRepository output, NameValueCollection fields, params string[] names)
    {
        foreach (string name in names)
            if (fields[name] != null) output.Add(Pair(name, fields[name]));
    }

    static NameValuePair Pair(string name, string value)
    {
        return new NameValuePair(name, Charset.GetBytes(value));
    }
}
