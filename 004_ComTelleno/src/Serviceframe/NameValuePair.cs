/*
 * Holds one name and a raw byte value, and reads or writes the pair in a length-prefixed binary
 * form. On the wire a pair is a 2-byte big-endian name length, the name in Encoding.Default, then
 * the value length and the value bytes. The value length takes 2 bytes under protocol 1.0 and 4
 * bytes under 1.1 and 1.2. Version selects the form and must be set to a supported value before
 * Serialize or Size is used; GetInstance sets it on the pairs it reads. The static helpers convert
 * lengths to and from big-endian bytes and read exact byte counts from a stream.
 */
using System;
using System.Text;
using System.IO;
using Com.Telleno.Util;
using System.Security.Cryptography.X509Certificates;

namespace Com.Telleno.Serviceframe
{
    public class NameValuePair
    {
        private string m_strName;

        /// <summary>
        /// 设置UUF的协议版本号
        /// </summary>
        private int version = 0;
        /// <summary>
        /// The constructors leave version at 0. Serialize and Size accept only the 1.0, 1.1 and 1.2
        /// constants and throw IOException for any other value.
        /// </summary>
        public int Version
        {
            set
            {
                version = value;
            }
            get
            {
                return version;
            }
        }

        /// <summary>
        /// 设置名值对中名称的get和set方法，名称不能为空值
        /// </summary>
        public string Name
        {
            set
            {
                // Only this setter rejects null. The constructors store the name unchecked, so a
                // null name fails later, when it is encoded.
                if (value == null)
                {
                    throw new ArgumentException();
                }
                m_strName = value;
            }
            get
            {
                return m_strName;
            }
        }
        
        /// <summary>
        /// 设置名值对的大小，以字节为最小单位
        /// </summary>
        internal int Size
        {
            get
            {
                int size = 0;
                // Matches Serialize byte for byte. Name AB with a 3-byte value is 2+2+2+3 = 9
                // bytes under 1.0 and 2+2+4+3 = 11 bytes under 1.1 or 1.2.
                if (version == ServiceFrameProtocolVersion.VERSION_1_0)
                    size = 2 + Encoding.Default.GetBytes(m_strName).Length + 2 + m_value.Length;
                else if (version == ServiceFrameProtocolVersion.VERSION_1_1
                        || version == ServiceFrameProtocolVersion.VERSION_1_2)
                    size = 2 + Encoding.Default.GetBytes(m_strName).Length + 4 + m_value.Length;
                else
                    throw new IOException("不支持的协议版本，Version=[" + version + "]。");

                if (size > int.MaxValue)
                {
                    throw new SystemException();
                }
                return size;
            }
        }

        /// <summary>
        /// 名值对的构造方法，需要传入名称和value值
        /// </summary>
        public NameValuePair(string strName, byte[] value)
        {
            // The array is stored, not copied, so later changes to the caller's bytes show in the
            // pair. The copy constructor below shares the array the same way, and neither
            // constructor copies version.
            m_strName = strName;
            m_value = value;
        }

        /// <summary>
        /// 重载上面的构造方法，差别是value值为一个string类型
        /// </summary>
        public NameValuePair(string strName, string value)
            : this(strName, Encoding.Default.GetBytes(value))
        { }

        /// <summary>
        /// 复制构造函数
        /// </summary>
        public NameValuePair(NameValuePair nvp)
            : this(nvp.m_strName, nvp.m_value)
        { }

        /// <summary>
        /// 把一个整数转化成2个字节的字节流
        /// </summary>
        internal static void Short2bytes(int n, byte[] ab)
        {
            // Big-endian: 300 gives bytes 0x01, 0x2C. A length over 65535 does not fit and throws.
            if (n > 0xFFFF)
                throw new IOException("数据长度超过2字节的限制，Length=[" + n + "]。");
            ab[1] = (byte)((0xFF) & n);
            ab[0] = (byte)((0xFF00 & n) >> 8);
            return;
        }

        /// <summary>
        /// 把一个整数转化成4个字节的字节流
        /// </summary>
        internal static void Int2bytes(int n, byte[] ab)
        {
            // Big-endian over all 4 bytes: 70000 (0x00011170) gives 0x00, 0x01, 0x11, 0x70. No
            // range check is needed because any int fits.
            ab[3] = (byte)((0x000000FF) & n);
            ab[2] = (byte)((0x0000FF00 & n) >> 8);
            ab[1] = (byte)((0x00FF0000 & n) >> 16);
            ab[0] = (byte)((0xFF000000 & n) >> 24);
            return;
        }

        /// <summary>
        /// 把一个2字节的字节转化整数
        /// </summary>
        internal static short Bytes2short(byte[] b)
        {
            int mask = 0xff;
            int temp = 0;
            int n = 0;
            for (int i = 0; i < 2; i++)
            {
                // Shifts in one byte per pass, most significant first, so 0x01, 0x2C gives 300.
                n <<= 8;
                temp = b[i] & mask;
                n |= temp;
            }
            // Casting to short makes values of 32768 or more negative; lengths are read back
            // unsigned by their callers.
            return (short)n;
        }

        /// <summary>
        /// 把一个4字节的字节转化整数
        /// </summary>
        internal static int Bytes2int(byte[] b)
        {
            int mask = 0xff;
            int temp = 0;
            int n = 0;
            for (int i = 0; i < 4; i++)
            {
                n <<= 8;
                temp = b[i] & mask;
                n |= temp;
            }
            // A first byte of 0x80 or more gives a negative result, which ReadBytes rejects as an
            // invalid length.
            return n;
        }

        /// <summary>
        /// 将名值对的内容输出指定stream
        /// </summary>
        internal virtual int Serialize(Stream os)
        {
            byte[] temp2Bytes = new byte[2];
            byte[] temp4Bytes = new byte[4];

            // The name length goes into 2 bytes, so a name whose Encoding.Default bytes exceed
            // 65535 makes Short2bytes throw before anything is written for this pair.
            byte[] nameBytes = Encoding.Default.GetBytes(m_strName);

            Short2bytes(nameBytes.Length, temp2Bytes);
            os.Write(temp2Bytes, 0, temp2Bytes.Length);

            os.Write(nameBytes, 0, nameBytes.Length);

            if (version == ServiceFrameProtocolVersion.VERSION_1_0)
            {
                // Under 1.0 the 2-byte prefix limits the value to 65535 bytes, and Short2bytes
                // throws above that.
                Short2bytes(m_value.Length, temp2Bytes);
                os.Write(temp2Bytes, 0, temp2Bytes.Length);

                os.Write(m_value, 0, m_value.Length);

                return 2 + nameBytes.Length + 2 + m_value.Length;
            }
            else if (version == ServiceFrameProtocolVersion.VERSION_1_1
                   || version == ServiceFrameProtocolVersion.VERSION_1_2)
            {
                Int2bytes(m_value.Length, temp4Bytes);
                os.Write(temp4Bytes, 0, temp4Bytes.Length);

                os.Write(m_value, 0, m_value.Length);

                // The returned count equals what Size reports for the same version.
                return  2 + nameBytes.Length + 4 + m_value.Length;
            }
            else
            {
                throw new IOException("不支持的协议版本，Version=[" + version + "]。");
            }
        }

        /// <summary>
        /// 将指定的输入流中指定长度的字节读入指定的输出数组中
        /// </summary>
        internal static void Read(Stream inStream, byte[] buffer, int off, int nLen)
        {
            int nLenRead = -1;

            // Stream.Read may return fewer bytes than requested, so the loop advances off and
            // lowers nLen until the range is full. A read of 0 means the stream ended early and
            // throws. An nLen of zero or less reads nothing.
            if (nLen > 0)
            {
                do
                {
                    nLenRead = inStream.Read(buffer, off, nLen);
                    
                    if (nLenRead <= 0)
                    {
                        throw new EndOfStreamException(); 
                    }
                    off += nLenRead;
                    nLen -= nLenRead;
                } while (nLen > 0);
            }
        }

        /// <summary>
        /// 得到一个名值对
        /// </summary>
        internal static NameValuePair GetInstance(Stream inStream, int version)
        {
            byte[] lenBytes = new byte[2];

            // 名称长度
            Read(inStream, lenBytes, 0, 2);

            // 名称
            int length = Bytes2short(lenBytes) & 0xFFFF;
            // The name bytes are read raw here and decoded with Encoding.Default only at the end,
            // just as Serialize encodes them.
            byte[] nameBytes = ReadBytes(inStream, length);

            // 值的长度及值
            if (version == ServiceFrameProtocolVersion.VERSION_1_0)
            {
                Read(inStream, lenBytes, 0, 2);
                // Masking with 0xFFFF undoes the sign of the short, so a length field of 0x80,
                // 0x00 reads as 32768 rather than -32768.
                length = Bytes2short(lenBytes) & 0xFFFF;
            }
            else if (version == ServiceFrameProtocolVersion.VERSION_1_1
                    || version == ServiceFrameProtocolVersion.VERSION_1_2)
            {
                byte[] lenBytes4 = new byte[4];
                Read(inStream, lenBytes4, 0, 4);
                // A 4-byte length can come out negative, and ReadBytes rejects it before reading
                // anything.
                length = Bytes2int(lenBytes4);
            }
            else
            {
                throw new IOException("不支持的协议版本，Version=[" + version + "]。");
            }

            byte[] valueBytes = ReadBytes(inStream, length);

            NameValuePair ret = new NameValuePair(Encoding.Default.GetString(nameBytes), valueBytes);
            // Version is copied onto the pair so it can be sized or serialized again in the same
            // form it was read.
            ret.Version = version;
            return ret;
        }

        /// <summary>
        /// 从输入流中分块读取指定长度的字节，内存随实际收到的数据增长
        /// </summary>
        private static byte[] ReadBytes(Stream inStream, int length)
        {
            if (length < 0)
                throw new IOException("无效的数据长度，Length=[" + length + "]。");

            MemoryStream buffer = new MemoryStream();
            // The buffer starts at no more than 8192 bytes and grows only as data arrives, so a
            // huge length from a damaged header ends in EndOfStreamException instead of one large
            // allocation up front. A length of 20000 is read as 8192, 8192 and 3616 bytes, and a
            // length of 0 gives an empty array.
            byte[] chunk = new byte[Math.Min(length, 8192)];
            while (length > 0)
            {
                int n = Math.Min(length, chunk.Length);
                Read(inStream, chunk, 0, n);
                buffer.Write(chunk, 0, n);
                length -= n;
            }
            return buffer.ToArray();
        }

        /// <summary>
        /// 设置和得到名值对的value值
        /// </summary>
        private byte[] m_value;
        /// <summary>
        /// Returns the stored array itself, so changes to it alter the pair.
        /// </summary>
        public virtual byte[] GetValue()
        {
            return m_value;
        }
        
        public virtual void SetValue(byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentException();
            }
            m_value = value;
        }

        public virtual void SetValue(String strValue)
        {
            if (strValue == null)
            {
                throw new ArgumentException();
            }

            // The string goes through Encoding.Default, as in the string constructor.
            SetValue(Encoding.Default.GetBytes(strValue));
        }

        /// <summary>
        /// 名值对的toString方法，把名值对的信息连接成一个字符串返回
        /// </summary>
        public override string ToString()
        {
            // 5242880 is 5 × 1024 × 1024, so a value over 5 MiB is shown as a marker instead of
            // being decoded into the text.
            if (m_value.Length > 5242880)
                return m_strName + "\t大字段";
            else
                return m_strName + "\t" + new string(Encoding.Default.GetChars(m_value));
        }
    }
}
