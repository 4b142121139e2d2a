// Stand-in for SQL Server: a loopback console program that speaks enough TDS 7.4 ([MS-TDS]) for
// Mono's System.Data.SqlClient (PRELOGIN without encryption, LOGIN7, SQL batches, RPC
// sp_executesql with int, nvarchar, ntext and datetime parameters, transaction requests) and keeps
// the tables in SQLite through Mono.Data.Sqlite. T-SQL is translated only where SQLite differs.
// Usage: mono SqlServer.exe <port> <sqlite file> [schema .sql file, run when the file is new]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

/// <summary>
/// Main accepts loopback connections and gives each one a background thread and a Session with its
/// own SQLite connection. A Session reads one TDS message at a time and dispatches it by type. It
/// collects the answer in a Tokens stream and sends it back as reply packets, and if handling
/// throws, an error token replaces the whole answer.
/// </summary>
public class SqlServer
{
    const byte Batch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, TransactionRequest = 0x0E, Login = 0x10, PreLogin = 0x12;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime Epoch = new DateTime(1900, 1, 1);

    static void Main(string[] args)
    {
        string connectionString = "Data Source=" + args[1];
        bool isNew = !File.Exists(args[1]);
        if (isNew && args.Length > 2)
            using (var db = new SqliteConnection(connectionString))
            {
                db.Open();
                new SqliteCommand(Translate(File.ReadAllText(args[2])), db).ExecuteNonQuery();
            }
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Session(client, connectionString).Run()) { IsBackground = true }.Start();
        }
    }

    /// <summary>T-SQL that SQLite does not take: nocount, @@IDENTITY and identity columns. Text
    /// columns of a new table compare without regard to (ASCII) case, as the announced CI
    /// collation does.</summary>
    public static string Translate(string sql)
    {
        sql = Regex.Replace(sql, @"(?<=\bcreate\s+table\b[^;]*)\b(nvarchar\s*\(\s*\d+\s*\)|ntext\b)", "$1 collate nocase", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"set\s+nocount\s+(on|off)\s*;?", "", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"@@IDENTITY", "last_insert_rowid()", RegexOptions.IgnoreCase);
        return Regex.Replace(sql, @"\bint\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)", "integer", RegexOptions.IgnoreCase);
    }

    /// <summary>One client connection with its own SQLite connection and transaction.</summary>
    class Session
    {
        readonly TcpClient client;
        readonly Stream stream;
        readonly SqliteConnection db;
        SqliteTransaction transaction;
        long transactionId;

        public Session(TcpClient client, string connectionString)
        {
            this.client = client;
            stream = client.GetStream();
            db = new SqliteConnection(connectionString);
            db.Open();
        }

        public void Run()
        {
            using (client)
            using (db)
            {
                try
                {
                    while (true)
                    {
                        byte type;
                        byte[] message = ReadMessage(out type);
                        if (message == null) return;
                        var reply = new Tokens();
                        try
                        {
                            switch (type)
                            {
                                case PreLogin: SendPreLogin(); continue;
                                // Any LOGIN7 is acknowledged here without checking its user or
                                // password, unlike SQL Server, which authenticates the login.
                                case Login: LoginAck(reply); break;
                                case Batch: RunBatch(message, reply); break;
                                case Rpc: RunRpc(message, reply); break;
                                case TransactionRequest: RunTransaction(message, reply); break;
                                case Attention: reply.Done(0xFD, 0x20, 0); break;
                                default: throw new NotSupportedException("TDS message type " + type);
                            }
                        }
                        catch (Exception e)
                        {
                            reply = new Tokens();
                            reply.Error(e.Message);
                            reply.Done(0xFD, 0x02, 0);
                        }
                        Send(Reply, reply.ToArray());
                    }
                }
                catch (IOException) { }
            }
        }

        /// <summary>Reads packets up to the end of one message; null when the client has gone.</summary>
        byte[] ReadMessage(out byte type)
        {
            var message = new MemoryStream();
            type = 0;
            while (true)
            {
                byte[] header = ReadExactly(8);
                if (header == null) return null;
                type = header[0];
                int length = header[2] << 8 | header[3];
                message.Write(ReadExactly(length - 8), 0, length - 8);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) return null;
                read += n;
            }
            return buffer;
        }

        void Send(byte type, byte[] payload)
        {
            const int size = 4096;
            int offset = 0;
            do
            {
                int length = Math.Min(size - 8, payload.Length - offset);
                bool last = offset + length == payload.Length;
                stream.Write(new byte[] { type, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0 }, 0, 8);
                stream.Write(payload, offset, length);
                offset += length;
            } while (offset < payload.Length);
            stream.Flush();
        }

        /// <summary>Answers PRELOGIN with version, no encryption, no instance and no MARS.</summary>
        void SendPreLogin()
        {
            byte[] options = { 0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
                               0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02, 0x00, 0x00 };
            Send(Reply, options);
        }

        /// <summary>
        /// The database is always reported as master, whatever the client named in LOGIN7, whereas
        /// SQL Server switches to the requested database.
        /// </summary>
        void LoginAck(Tokens reply)
        {
            reply.EnvChange(1, Tokens.Text("master"), Tokens.Text(""));
            reply.EnvChange(7, Tokens.Bytes(Collation), Tokens.Bytes(new byte[0]));
            var ack = new Tokens();
            ack.Byte(1);
            ack.Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.Raw(Tokens.Text("SqlServer stand-in"));
            ack.Raw(new byte[] { 15, 0, 0, 1 });
            reply.Token(0xAD, ack.ToArray());
            // The packet size is always announced as 4096 whatever the client asked for, while SQL
            // Server takes the size from the LOGIN7 request.
            reply.EnvChange(4, Tokens.Text("4096"), Tokens.Text("4096"));
            reply.Done(0xFD, 0, 0);
        }

        static int SkipHeaders(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        void RunBatch(byte[] message, Tokens reply)
        {
            int start = SkipHeaders(message);
            string sql = Encoding.Unicode.GetString(message, start, message.Length - start);
            Execute(sql, new Dictionary<string, object>(), reply, false);
        }

        /// <summary>sp_executesql: the statement, the declarations, then the named values.</summary>
        void RunRpc(byte[] message, Tokens reply)
        {
            var reader = new BinaryReader(new MemoryStream(message));
            reader.ReadBytes(SkipHeaders(message));
            ushort nameLength = reader.ReadUInt16();
            string procedure = nameLength == 0xFFFF ? "#" + reader.ReadUInt16() : Encoding.Unicode.GetString(reader.ReadBytes(nameLength * 2));
            // Only sp_executesql is run, whether sent by name or by procedure id 10; SQL Server
            // runs any stored procedure sent by RPC.
            if (procedure != "#10" && !procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("procedure " + procedure);
            reader.ReadUInt16();
            var values = new List<KeyValuePair<string, object>>();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                string name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
                reader.ReadByte();
                values.Add(new KeyValuePair<string, object>(name, ReadValue(reader)));
            }
            var parameters = values.Skip(2).ToDictionary(v => v.Key, v => v.Value);
            Execute((string)values[0].Value, parameters, reply, true);
        }

        /// <summary>A parameter value of the types the client sends: INTN, BITN, FLTN, DATETIMN, NVARCHAR/NCHAR and NTEXT.</summary>
        static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0x26:
                case 0x68:
                case 0x6D:
                case 0x6F:
                    reader.ReadByte();
                    byte length = reader.ReadByte();
                    if (length == 0) return DBNull.Value;
                    byte[] data = reader.ReadBytes(length);
                    if (type == 0x26) return length == 1 ? data[0] : length == 2 ? BitConverter.ToInt16(data, 0) : length == 4 ? BitConverter.ToInt32(data, 0) : BitConverter.ToInt64(data, 0);
                    if (type == 0x68) return data[0] != 0;
                    if (type == 0x6D) return length == 4 ? BitConverter.ToSingle(data, 0) : BitConverter.ToDouble(data, 0);
                    return ToDateTime(data);
                case 0xE7:
                case 0xEF:
                    ushort max = reader.ReadUInt16();
                    reader.ReadBytes(5);
                    if (max == 0xFFFF) return ReadPlp(reader);
                    ushort size = reader.ReadUInt16();
                    return size == 0xFFFF ? (object)DBNull.Value : Encoding.Unicode.GetString(reader.ReadBytes(size));
                case 0x63:
                    reader.ReadInt32();
                    reader.ReadBytes(5);
                    int textLength = reader.ReadInt32();
                    return textLength < 0 ? (object)DBNull.Value : Encoding.Unicode.GetString(reader.ReadBytes(textLength));
            }
            throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
        }

        static object ReadPlp(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue) return DBNull.Value;
            var text = new MemoryStream();
            for (int chunk = reader.ReadInt32(); chunk > 0; chunk = reader.ReadInt32())
                text.Write(reader.ReadBytes(chunk), 0, chunk);
            return Encoding.Unicode.GetString(text.ToArray());
        }

        static DateTime ToDateTime(byte[] data)
        {
            return Epoch.AddDays(BitConverter.ToInt32(data, 0)).AddMilliseconds(BitConverter.ToUInt32(data, 4) * 10 / 3.0);
        }

        /// <summary>Begin, commit and rollback, each answered with its ENVCHANGE.</summary>
        void RunTransaction(byte[] message, Tokens reply)
        {
            ushort request = BitConverter.ToUInt16(message, SkipHeaders(message));
            byte[] descriptor = BitConverter.GetBytes(transactionId);
            switch (request)
            {
                case 5:
                    transaction = db.BeginTransaction();
                    descriptor = BitConverter.GetBytes(++transactionId);
                    reply.EnvChange(8, Tokens.Bytes(descriptor), Tokens.Bytes(new byte[0]));
                    break;
                case 7:
                case 8:
                    if (request == 7) transaction.Commit(); else transaction.Rollback();
                    transaction = null;
                    reply.EnvChange(request == 7 ? (byte)9 : (byte)10, Tokens.Bytes(new byte[0]), Tokens.Bytes(descriptor));
                    break;
                // Only begin, commit and rollback are handled, and any other transaction request
                // such as a save point gets an error here, while SQL Server supports them.
                default:
                    throw new NotSupportedException("transaction request " + request);
            }
            reply.Done(0xFD, 0, 0);
        }

        /// <summary>Runs the statements and writes each result set, then the count of rows changed.</summary>
        void Execute(string sql, Dictionary<string, object> parameters, Tokens reply, bool rpc)
        {
            var command = new SqliteCommand(Translate(sql), db, transaction);
            foreach (var parameter in parameters)
                command.Parameters.AddWithValue(parameter.Key, parameter.Value is DateTime
                    ? ((DateTime)parameter.Value).ToString("yyyy-MM-dd HH:mm:ss.fff") : parameter.Value);
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0) continue;
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    reply.ResultSet(Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray(), rows);
                    reply.Done(rpc ? (byte)0xFF : (byte)0xFD, 0x11, rows.Count);
                } while (reader.NextResult());
                // A whole batch ends with a single DONE carrying SQLite's total of changed rows,
                // whereas SQL Server sends a DONE or DONEINPROC with its own count for each
                // statement.
                int changed = Math.Max(reader.RecordsAffected, 0);
                reply.Done(rpc ? (byte)0xFE : (byte)0xFD, 0x10, changed);
            }
        }
    }

    /// <summary>A TDS token stream, little-endian.</summary>
    class Tokens
    {
        readonly MemoryStream buffer = new MemoryStream();

        public byte[] ToArray() { return buffer.ToArray(); }
        public void Byte(byte value) { buffer.WriteByte(value); }
        public void Raw(byte[] data) { buffer.Write(data, 0, data.Length); }
        void Short(int value) { Raw(BitConverter.GetBytes((ushort)value)); }

        /// <summary>B_VARCHAR: a length in characters and UTF-16 text.</summary>
        public static byte[] Text(string text)
        {
            return new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();
        }

        public static byte[] Bytes(byte[] data)
        {
            return new[] { (byte)data.Length }.Concat(data).ToArray();
        }

        public void Token(byte token, byte[] data)
        {
            Byte(token);
            Short(data.Length);
            Raw(data);
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Token(0xE3, new[] { type }.Concat(newValue).Concat(oldValue).ToArray());
        }

        public void Done(byte token, int status, long count)
        {
            Byte(token);
            Short(status);
            Short(0xC1);
            Raw(BitConverter.GetBytes(count));
        }

        public void Error(string message)
        {
            var error = new Tokens();
            // Every failure is reported as error number 50000, state 1, severity 16 with the
            // exception's message, not with the specific number and state SQL Server would give.
            error.Raw(BitConverter.GetBytes(50000));
            error.Byte(1);
            error.Byte(16);
            error.Short(message.Length);
            error.Raw(Encoding.Unicode.GetBytes(message));
            error.Raw(Text("SqlServer stand-in"));
            error.Raw(Text(""));
            error.Raw(BitConverter.GetBytes(1));
            Token(0xAA, error.ToArray());
        }

        /// <summary>
        /// COLMETADATA and ROWs: whole numbers as bigint, other numbers as float, dates as datetime,
        /// anything else as nvarchar(max); a column takes the type of its first value that is not null.
        /// </summary>
        public void ResultSet(string[] names, List<object[]> rows)
        {
            // Unlike SQL Server, which describes a column by its declared type, an int or smallint
            // column is reported here as bigint, and a column holding only nulls as nvarchar(max).
            var kinds = new char[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                object first = rows.Select(r => r[i]).FirstOrDefault(v => !(v is DBNull) && v != null);
                kinds[i] = first is long || first is int || first is short || first is byte || first is bool ? 'i'
                    : first is double || first is float || first is decimal ? 'f' : first is DateTime ? 'd' : 's';
            }
            Byte(0x81);
            Short(names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                Raw(BitConverter.GetBytes(0));
                Short(0x0009);
                switch (kinds[i])
                {
                    case 'i': Raw(new byte[] { 0x26, 8 }); break;
                    case 'f': Raw(new byte[] { 0x6D, 8 }); break;
                    case 'd': Raw(new byte[] { 0x6F, 8 }); break;
                    default: Byte(0xE7); Short(0xFFFF); Raw(Collation); break;
                }
                Raw(Text(names[i]));
            }
            foreach (object[] row in rows)
            {
                Byte(0xD1);
                for (int i = 0; i < names.Length; i++)
                {
                    object value = row[i];
                    bool isNull = value == null || value is DBNull;
                    switch (kinds[i])
                    {
                        case 'i': Byte(isNull ? (byte)0 : (byte)8); if (!isNull) Raw(BitConverter.GetBytes(Convert.ToInt64(value))); break;
                        case 'f': Byte(isNull ? (byte)0 : (byte)8); if (!isNull) Raw(BitConverter.GetBytes(Convert.ToDouble(value))); break;
                        case 'd':
                            Byte(isNull ? (byte)0 : (byte)8);
                            if (isNull) break;
                            TimeSpan since = Convert.ToDateTime(value) - Epoch;
                            Raw(BitConverter.GetBytes((int)Math.Floor(since.TotalDays)));
                            Raw(BitConverter.GetBytes((uint)Math.Round((since - TimeSpan.FromDays(Math.Floor(since.TotalDays))).TotalMilliseconds * 0.3)));
                            break;
                        default:
                            if (isNull) { Raw(BitConverter.GetBytes(ulong.MaxValue)); break; }
                            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value));
                            Raw(BitConverter.GetBytes((ulong)text.Length));
                            if (text.Length > 0) { Raw(BitConverter.GetBytes(text.Length)); Raw(text); }
                            Raw(BitConverter.GetBytes(0));
                            break;
                    }
                }
            }
        }
    }
}
