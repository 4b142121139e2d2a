using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;

using log4net;

using Com.Telleno.Serviceframe;
using Com.Telleno.Raapi.Info;
using Com.Telleno.Util;
using System.Net.Sockets;

namespace Com.Telleno.Raapi.Implement
{
    public class RaConnectionImpl : RaConnection
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(RaConnectionImpl));

        private string icaHost;
        private int icaPort;
        private int timeOut = 0;
        private TcpClient sckClient = null;

        /**
         * 对应ICA.serviceframe1.2
         */
        private int version = ServiceFrameProtocolVersion.VERSION_1_2;
        /// <summary>
        /// The charset name from the URL query, passed to Encoding.GetEncoding for every request
        /// and reply value. When it is null, Encoding.Default is used in both directions.
        /// </summary>
        private string characterEncoding = null;

        public RaConnectionImpl()
            : base()
        {
            log.Info("使用默认服务配置：raHost=[127.0.0.1], raPort=[5501]");
            // Connects at once to the fixed local host and port logged above. If nothing listens
            // there, the TcpClient constructor throws SocketException.
            sckClient = new TcpClient("127.0.0.1", 5501);
        }

        /// <summary>
        /// 构造方法
        /// <p>
        /// 根据icaHost和icaPort建立连接
        /// ://IP:PORT/?version=VERSION&amp;characterEncoding=ENCODING
        /// </p>
        /// </summary>
        /// <param name="icaUrl">如：ica://IP:PORT/</param>
        public RaConnectionImpl(string icaUrl)
        {
            if (!RegexUtils.Matches(icaUrl, "^ica://[^:]*:.*"))
                throw new IOException("无效的ICA URL：" + icaUrl);

            log.Info("ICA服务：URL=[" + icaUrl + "]");

            ParseIcaUrl(icaUrl);

            sckClient = new TcpClient(icaHost, icaPort);
            // ReceiveTimeout is in milliseconds, so a timeOut of 30 seconds becomes 30000. At zero
            // the default stays, and reads have no time limit.
            if (timeOut > 0) sckClient.ReceiveTimeout = timeOut * 1000;
        }

        public RaConnectionImpl(string raHost, int raPort, int timeOut)
        {
            sckClient = new TcpClient(raHost, raPort);
            // timeOut is in seconds, so 5 gives a 5000 ms receive timeout. This constructor never
            // calls ParseIcaUrl, so version keeps its initial value and characterEncoding stays
            // null.
            sckClient.ReceiveTimeout = timeOut * 1000;
        }

        public void ParseIcaUrl(string icaUrl)
        {
            icaHost = RegexUtils.ExceptMatches(icaUrl, "^ica://|:.*");
            string icaPortStr = RegexUtils.ExceptMatches(icaUrl,"^ica://.*:|/.*");
            icaPort = int.Parse(icaPortStr);

            // Removing the scheme, host, port and optional slash leaves the query part, e.g.
            // "?version=2" or "version=2&characterEncoding=GBK", whose leading "?" is dropped; with
            // no query this is an empty string, never null.
            string paramStr = RegexUtils.ExceptMatches(icaUrl, "^ica://.*:[^/]*/?");
            NameValueCollection paramNVC = new NameValueCollection();
            if (paramStr != null)
            {
                // Each piece is trimmed, and a piece with no '=' or starting with '=' is ignored.
                // A repeated name keeps its last value, so version=1&version=2 gives 2.
                string[] paramArray = paramStr.TrimStart('?').Split('&');
                for (int i = 0; i < paramArray.Length; i++)
                {
                    String param = paramArray[i].Trim();

                    int flagIndex = param.IndexOf("=");
                    if (flagIndex > 0)
                    {
                        paramNVC[param.Substring(0, flagIndex)] = param.Substring(flagIndex + 1);
                    }
                }
            }

            string versionStr = paramNVC.Get("version");
            if (versionStr != null)
            {
                // A non-numeric version throws FormatException, which happens in the constructor
                // before the socket is opened.
                version = int.Parse(versionStr);
            }

            log.Debug("RaApi ServiceFrame版本 = [" + version + "]");

            // Null when absent, which makes Request encode requests and decode replies with the
            // system default encoding.
            characterEncoding = paramNVC.Get("characterEncoding");
        }

        public void Close()
        {
            try
            {
                // Any exception raised while closing is logged and not rethrown.
                sckClient.Close();
                log.Debug("关闭RaConnection连接");
            }
            catch (System.Exception e)
            {
                log.Error("关闭RaConnection连接失败" + e.StackTrace);
            }
        }

        /// <summary>
        /// Sends inValue as one packet and copies every returned pair into outValue, encoded and
        /// decoded with characterEncoding or the system default; a later pair with the same name
        /// overwrites an earlier one.
        /// </summary>
        public long Request(NameValueCollection inValue, NameValueCollection outValue)
        {
            DataPacket dataPacket = RequestDataPacket(inValue);
            dataPacket.Version = version;

            long status = dataPacket.Status;
            // Status zero and one other value go on to read the reply pairs. Any other status is
            // returned at once, and outValue is left untouched.
            if (status != 0 && status != -24295)
                return status;

            NVRepository nvRepository = dataPacket.NVRepository;
            for (int i = 0; i < nvRepository.Size(); i++)
            {
                NameValuePair nvp = nvRepository.ElementAt(i);
                string name = nvp.Name;
                string value = null;
                if (characterEncoding != null)
                {
                    // Encoding.GetEncoding throws for an unknown charset name, so a bad
                    // characterEncoding from the URL fails on first use rather than in
                    // ParseIcaUrl.
                    value = new String(System.Text.Encoding.GetEncoding(characterEncoding).GetChars(nvp.GetValue()));
                    log.Debug("OUT(" + characterEncoding + "): [" + name + "]=[" + value + "]");
                }
                else
                {
                    /*以系统缺省字符集转换字符串*/
                    value = new String(System.Text.Encoding.Default.GetChars(nvp.GetValue()));
                    log.Debug("OUT: [" + name + "]=[" + value + "]");
                }
                outValue.Set(nvp.Name, value);
            }

            return dataPacket.Status;
        }

        /// <summary>
        /// Splits a multi-record reply into one collection per record: a pair named by
        /// NEXT_RESULT_TAG starts a record and the pair named by TOTAL_TAG ends it and adds it to
        /// outValue. Returns 2 or 3 without sending anything when either tag name is missing from the
        /// input.
        /// </summary>
        public long Request(NameValueCollection inValue,
                ArrayList outValue, PipeInteger total,
                NameValueCollection sqlOut)
        {
            string nextResultTag = inValue.Get("NEXT_RESULT_TAG");
            string totalTag = inValue.Get("TOTAL_TAG");
            if (nextResultTag == null)
            {
                return 2;
            }
            if (totalTag == null)
            {
                return 3;
            }

            DataPacket dataPacket = RequestDataPacket(inValue);
            dataPacket.Version = version;

            long status = dataPacket.Status;
            // Unlike the single-record Request, this one accepts only status zero.
            if (status != 0)
                return status;

            NVRepository nvRepository = dataPacket.NVRepository;
            // Pairs that arrive before the first NEXT_RESULT_TAG pair land in this first
            // collection and become part of the first record.
            NameValueCollection nvc = new NameValueCollection();
            for (int i = 0; i < nvRepository.Size(); i++)
            {
                NameValuePair nvp = nvRepository.ElementAt(i);
                String name = nvp.Name;
                string value = null;
                if (characterEncoding != null)
                {
                    value = new String(System.Text.Encoding.GetEncoding(characterEncoding).GetChars(nvp.GetValue()));
                    log.Debug("OUT(" + characterEncoding + "): " + name + "=" + value);
                }
                else
                {
                    value = new String(System.Text.Encoding.Default.GetChars(nvp.GetValue()));
                    log.Debug("OUT: " + name + "=" + value);
                }

                // Example with tags REC and TOTAL: the reply REC=1, NAME=a, TOTAL=2, REC=2,
                // NAME=b, TOTAL=2 gives two collections, {REC=1, NAME=a, TOTAL=2} and {REC=2,
                // NAME=b, TOTAL=2}, and total.Value ends as 2.
                if (name.Equals(nextResultTag))
                {
                    nvc = new NameValueCollection();
                    nvc[nextResultTag] = value;
                    continue;
                }

                nvc[name] = value;

                // The total pair is stored before the record is added, so each record contains it.
                // A total that is not an integer makes int.Parse throw after the record has
                // already been added.
                if (name.Equals(totalTag))
                {
                    /* 一条记录的结束 */
                    outValue.Add(nvc);
                    total.Value = int.Parse(value);
                }
                else if (name.Equals("SQL_RECORDS_COUNT")
                        || name.Equals("SQL_RECORDS_INDEX")
                        || name.Equals("SQL_SCRIPT_RUNTIME"))
                {
                    // These SQL pairs were already stored in the current record above, so they
                    // appear both there and in sqlOut.
                    sqlOut[name] = value;
                }
            }

            // Pairs after the last TOTAL_TAG pair belong to a record that is never added to
            // outValue.
            return dataPacket.Status;
        }

        private DataPacket RequestDataPacket(NameValueCollection inValue)
        {
            // Walks AllKeys with an enumerator, one step per Count. Get returns all values of a
            // multi-valued name joined by commas, so each name is sent once.
            IEnumerator names = inValue.AllKeys.GetEnumerator();

            DataPacket sendPacket = new DataPacket(version);
            for (int i = 0; i < inValue.Count; i++)
            {
                names.MoveNext();
                string name = (string)names.Current;
                string value = inValue.Get(name);
                if (characterEncoding != null)
                {
                    // Values are encoded with characterEncoding, as replies are decoded with it.
                    byte[] valueBytes = System.Text.Encoding.GetEncoding(characterEncoding).GetBytes(value);
                    sendPacket.NVRepository.Add(new NameValuePair(name, valueBytes));
                    log.Debug("IN(" + characterEncoding + "): [" + name + "]=[" + value + "]");
                }
                else
                {
                    // Without a charset, NameValuePair's string constructor encodes with
                    // Encoding.Default, which matches how replies are decoded in that case.
                    sendPacket.NVRepository.Add(new NameValuePair(name, value));
                    log.Debug("IN: [" + name + "]=[" + value + "]");
                }
            }

            // The whole request is written before any reply is read. The read below blocks until a
            // full packet arrives or ReceiveTimeout runs out.
            sendPacket.Serialize(sckClient.GetStream());

            bool isHugeDataFieldTransfer = false;
            // Only protocol 1.1 reads the reply with huge data field transfer turned on; 1.0 and
            // 1.2 read it with it off.
            if (version == ServiceFrameProtocolVersion.VERSION_1_1)
                isHugeDataFieldTransfer = true;

            DataPacket receivePacket = DataPacket.GetInstance(sckClient.GetStream(), isHugeDataFieldTransfer);
            return receivePacket;
        }
    }
}
