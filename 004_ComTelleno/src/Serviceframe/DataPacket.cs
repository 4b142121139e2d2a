/*
 * Binary packet exchanged between transactions: a 4-byte big-endian length header, an extra
 * version byte for protocol 1.2, a 2-byte status, a 2-byte pair count, then each name-value pair.
 * Serialize writes this layout and GetInstance reads it back. The high bit of the first header
 * byte tells 1.2 packets apart from 1.0/1.1 ones. The version lives in the NVRepository and is
 * pushed onto each pair during serialisation.
 */
using System;
using System.IO;
using System.Text;

namespace Com.Telleno.Serviceframe
{
  /**
   * 用于已知的交易之间数据交换的数据包
   */
  public class DataPacket {
      /// <summary>
      /// Status code written as two bytes, so only its low 16 bits travel.
      /// </summary>
      private int m_status;
      private NVRepository m_anvp;

      public int Version {
          get {
              return m_anvp.Version;
          }
          set {
              m_anvp.Version = value;
          }
      }

      public int Status {
          get {
              return m_status;
          }
          set {
              m_status = value;
          }
      }

      public NVRepository NVRepository {
          get {
              return m_anvp;
          }
          set {
              m_anvp = value;
          }
      }

      /**
       * 此数据包的二进制流的长度，可用于检验数据包是否完整到达
      */
      public int Length {
          get {
              // Total bytes Serialize writes, counting the header itself. E.g. a repository Count
              // of 10 gives 4 + 10 + 4 = 18 for 1.0/1.1, and 19 for 1.2 with its version byte.
              int length = 4 + m_anvp.Count;
              if (length > Int32.MaxValue) {
                  throw new Exception();
              }
              int version = Version;
              if (version == ServiceFrameProtocolVersion.VERSION_1_0 || version == ServiceFrameProtocolVersion.VERSION_1_1) {
              }
              else if (Version == ServiceFrameProtocolVersion.VERSION_1_2) {  // for NVP3
                  length++;
              }
              else {
                  throw new IOException("不支持的协议版本，Version=[" + version + "]。");
              }
              return length + 4;
          }
      }

    #region CTOR
    /// <summary>
    /// the data packet class
    /// </summary>
    /// <param name="version">Version deprecated</param>
    public DataPacket(int version)
    {
      m_status = 0;
      m_anvp = new NVRepository(version);
    }
    #endregion
    
    #region INT2BYTES AND BYTES2INT
    /// <summary>
    /// Big-endian: ab[0] receives the top byte. E.g. 258 gives {0,0,1,2}.
    /// </summary>
    internal static void Int2bytes(int n, byte[] ab) 
    {
      ab[3] = (byte)(0xff & n);
      ab[2] = (byte)((0xff00 & n) >> 8);
      ab[1] = (byte)((0xff0000 & n) >> 16);
      ab[0] = (byte)((0xff000000L & n) >> 24);
    }
    
    /// <summary>
    /// Inverse of Int2bytes over the first four bytes, e.g. {0,0,1,2} gives 258.
    /// </summary>
    internal static int Bytes2int(byte[] b)
    {
        int n = 0;
        n = (((((b[0] & 0xFF) << 8) | (b[1] & 0xFF)) << 8) | (b[2] & 0xFF)) << 8 | (b[3] & 0xFF);
        return n;
    }

    /// <summary>
    /// Returns the byte as its value from 0 to 255.
    /// </summary>
    internal static int Byte2int(byte b)
    {
      if (b >= 0)
      {
        return b;
      }
      else
      {
        return 256 + b;
      }           
    }
    #endregion

    /// <summary>
    /// 序列化到一个流中,流是.Net Framework的流类对象
    /// 在Java Platform里面引用的是BufferOutputStream
    /// </summary>
    public int Serialize(Stream os) 
    {
        int len = 4 + m_anvp.Count;
        if (len > Int32.MaxValue)
        {
            //抛出序列化过程中数据长度超过2G限制（2^31）的异常（SystemException）。
            throw new SystemException();
        }

        byte[] ab = new byte[4];

        int version = Version;
        // For 1.0/1.1 the header carries len as is. For 1.2 it counts the extra version byte and
        // has its high bit set as the marker GetInstance tests.
        if (version == ServiceFrameProtocolVersion.VERSION_1_0 || version == ServiceFrameProtocolVersion.VERSION_1_1) {
            Int2bytes(len, ab);
        }
        else if (Version == ServiceFrameProtocolVersion.VERSION_1_2) { // for NVP3
            len++;
            Int2bytes(len, ab);
            ab[0] |= 0x80;
        }
        else {
            throw new IOException("不支持的协议版本，Version=[" + version + "]。");
        }

        os.Write(ab, 0, ab.Length);

        if (Version == ServiceFrameProtocolVersion.VERSION_1_2) {
            os.WriteByte(ServiceFrameProtocolVersion.VERSION_1_2);
        }

        NameValuePair.Short2bytes(m_status, ab);
        os.Write(ab, 0, 2);

        NameValuePair.Short2bytes(m_anvp.Size(), ab);
        os.Write(ab, 0, 2);

        // Each pair is given the packet's version before serialising, so all pairs use one
        // encoding.
        for (int i = 0, size = m_anvp.Size(); i < size; i++) {
            NameValuePair element = m_anvp.ElementAt(i);
            element.Version = Version;
            element.Serialize(os);
        }
        return len;
    }

    public static DataPacket GetInstance(Stream inStream, bool forceV2) 
    {
        // Version 0 is only a placeholder; it is overwritten below from the header.
        DataPacket datapacket = new DataPacket(0);

        byte[] ab = new byte[8192];
        NameValuePair.Read(inStream, ab, 0, 4);

        int len = 0;
        // High bit clear means 1.0, or 1.1 when forceV2 is set. High bit set requires a following
        // version byte equal to 1.2, else an IOException.
        if ((ab[0] & 0x80) == 0) {
            if (forceV2) datapacket.Version = ServiceFrameProtocolVersion.VERSION_1_1; else datapacket.Version = ServiceFrameProtocolVersion.VERSION_1_0;
            len = Bytes2int(ab);
        }
        else {
            byte[] buffer = new byte[1];
            NameValuePair.Read(inStream, buffer, 0, 1);
            int v = Byte2int(buffer[0]);
            if (v == ServiceFrameProtocolVersion.VERSION_1_2) {
                datapacket.Version = ServiceFrameProtocolVersion.VERSION_1_2;
                // The marker bit is cleared before decoding, or the length would come out
                // negative.
                ab[0] &= 0x7F;
                len = Bytes2int(ab);
            }
            else {
                throw new IOException("不支持的协议版本，Version=[" + v + "]。");
            }
        }

        if (len > Int32.MaxValue) {
            //抛出序列化过程中数据长度超过2G限制（2^31）的异常（SystemException）。
            throw new IOException("接受数据包长度超过2G限制，Length=[" + len + "]。");
        }

        if (len < 4) {
            throw new IOException("接受数据包长度不正确，Length=[" + len + "]。");
        }

        // Shrinks the scratch buffer when the packet is smaller than 8192 bytes; only its first
        // two bytes are used from here on.
        if (ab.Length > len) {
            ab = null;  // 帮助垃圾收集
            ab = new byte[len];
        }

        NameValuePair.Read(inStream, ab, 0, 2);
        datapacket.m_status = NameValuePair.Bytes2short(ab);
        NameValuePair.Read(inStream, ab, 0, 2);
        int up = NameValuePair.Bytes2short(ab);
        for (int i = 0; i < up; i++) {
            // Pairs are read in the order written, with the version decoded from the header.
            NameValuePair nv = NameValuePair.GetInstance(inStream, datapacket.Version);
            datapacket.NVRepository.Add(nv);
        }

        return datapacket;
    }

    public static String GetValue(String name, DataPacket dp) 
    {
        String s = null;
        // Only the first pair with this name is used. No match, or a value that decodes to an
        // empty string, gives null.
        NVRepository anvp = dp.NVRepository.find(name);
        if (anvp.Size() == 0) {
            return null;
        }
        // Decoded with the platform's default encoding, so both ends must share it.
        s = new String(Encoding.Default.GetChars(anvp.ElementAt(0).GetValue()));
        if (s.Length <= 0) {
            return null;
        }
        return s;
    }

    /// <summary>
    /// 打印函数
    /// </summary>
    public override String ToString() 
    {
      StringBuilder stringbuffer = new StringBuilder();  
      // Status prints in uppercase hex, e.g. 255 as FF, followed by one line per pair.
      stringbuffer.Append("Status: " + Convert.ToString(m_status, 16).ToUpper() + "\n");
      
      //打印对象池中的内容
      int i = m_anvp.Size();
      if (i > 0) 
      {
        for (int j = 0; j < i; j++)
        {
          stringbuffer.Append(m_anvp.ElementAt(j).ToString() + "\n");
        }
      }
      return stringbuffer.ToString();
    }
  }
}
