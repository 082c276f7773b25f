// Stand-in for SQL Server, for running the agent where none can be had: a TDS 7.4 listener on
// loopback that logs in one SQL user, runs SQL batches and sp_executesql calls on an in-memory
// SQLite database (Mono.Data.Sqlite), and answers with result sets as SQL Server does. The T-SQL
// date functions that the settings' queries use are registered as SQLite functions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace com.selmelin.stubs
{
    public class TdsServer
    {
        // SQL_Latin1_General_CP1_CI_AS, sent as the default collation.
        static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        readonly TcpListener listener;
        readonly string user, password;
        SqliteConnection db;

        static TdsServer()
        {
            foreach (Type t in new[] { typeof(GetDate), typeof(DateAdd), typeof(DateDiff), typeof(DatePart), typeof(DateName) })
                SqliteFunction.RegisterFunction(t);
        }

        public static void Main(string[] args)
        {
            // port user password [script]
            TdsServer server = new TdsServer(int.Parse(args[0]), args[1], args[2]);
            server.Load(File.ReadAllText(args.Length > 3 ? args[3] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "practice.sql")));
            server.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1," + args[0] + " for user " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public TdsServer(int port, string user, string password)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.user = user;
            this.password = password;
        }

        /// <summary>
        /// Replaces the database with a new one made by the script.
        /// </summary>
        public void Load(string script)
        {
            lock (this)
            {
                if (db != null)
                    db.Close();
                db = new SqliteConnection("Data Source=:memory:");
                db.Open();
                using (SqliteCommand cmd = new SqliteCommand(script, db))
                    cmd.ExecuteNonQuery();
            }
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream s = client.GetStream();
                try
                {
                    byte type;
                    byte[] m;
                    bool open = true;
                    while (open && (m = Read(s, out type)) != null)
                    {
                        MemoryStream reply = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(reply);
                        switch (type)
                        {
                            case 0x12:
                                PreLogin(w);
                                break;
                            case 0x10:
                                open = Login(m, w);
                                break;
                            case 0x01:
                                Execute(Encoding.Unicode.GetString(m, BitConverter.ToInt32(m, 0), m.Length - BitConverter.ToInt32(m, 0)), new Dictionary<string, object>(), false, w);
                                break;
                            case 0x03:
                                Dictionary<string, object> args = new Dictionary<string, object>();
                                string stmt;
                                try
                                {
                                    stmt = ExecuteSqlArguments(m, args);
                                }
                                catch (Exception e)
                                {
                                    Error(w, 0xFE, 50000, 16, e.Message);
                                    break;
                                }
                                Execute(stmt, args, true, w);
                                break;
                            case 0x06:
                                Done(w, 0xFD, 0x20, -1);
                                break;
                            default:
                                Error(w, 0xFD, 50000, 16, "Unsupported TDS message type " + type);
                                break;
                        }
                        Send(s, reply.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        static byte[] Read(Stream s, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFull(s, header))
                    return null;
                type = header[0];
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFull(s, body))
                    return null;
                message.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        static bool ReadFull(Stream s, byte[] buffer)
        {
            for (int got = 0, n; got < buffer.Length; got += n)
                if ((n = s.Read(buffer, got, buffer.Length - got)) == 0)
                    return false;
            return true;
        }

        /// <summary>
        /// Sends a reply as tabular-result packets of at most 4096 bytes, the size a client uses
        /// until the server changes it.
        /// </summary>
        static void Send(Stream s, byte[] payload)
        {
            const int room = 4096 - 8;
            int id = 1;
            for (int at = 0; at == 0 || at < payload.Length; at += room)
            {
                int len = Math.Min(room, payload.Length - at);
                bool last = at + len >= payload.Length;
                byte[] header = { 0x04, (byte)(last ? 1 : 0), (byte)((len + 8) >> 8), (byte)(len + 8), 0, 0, (byte)id++, 0 };
                s.Write(header, 0, 8);
                s.Write(payload, at, len);
            }
        }

        static void PreLogin(BinaryWriter w)
        {
            // VERSION, ENCRYPTION (not supported, so no TLS follows), INSTOPT, THREADID, MARS.
            byte[][] options = { new byte[] { 16, 0, 0x0F, 0xA0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] o in options)
                w.Write(o);
        }

        bool Login(byte[] m, BinaryWriter w)
        {
            Func<int, string> field = at => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), 2 * BitConverter.ToUInt16(m, at + 2));
            // The password travels with each byte's nibbles swapped and XORed with 0xA5.
            byte[] pwd = new byte[2 * BitConverter.ToUInt16(m, 46)];
            for (int i = 0; i < pwd.Length; i++)
            {
                int b = m[BitConverter.ToUInt16(m, 44) + i] ^ 0xA5;
                pwd[i] = (byte)(b << 4 | b >> 4);
            }
            string login = field(40);
            if (login != user || Encoding.Unicode.GetString(pwd) != password)
            {
                Error(w, 0xFD, 18456, 14, "Login failed for user '" + login + "'.");
                return false;
            }
            // The database named in the login is reported as the current one without any check,
            // even when it is empty, and only database, collation and LOGINACK are sent. SQL
            // Server fails a login to a database that does not exist and uses the login's default
            // database when none is named. It also sends language and packet-size changes and info
            // messages, so a client here keeps its 4096-byte packets.
            Token(w, 0xE3, b =>
            {
                b.Write((byte)1);
                BVarChar(b, field(68));
                BVarChar(b, "master");
            });
            Token(w, 0xE3, b =>
            {
                b.Write((byte)7);
                b.Write((byte)collation.Length);
                b.Write(collation);
                b.Write((byte)0);
            });
            Token(w, 0xAD, b =>
            {
                b.Write((byte)1);
                b.Write(new byte[] { 0x74, 0, 0, 0x04 });
                BVarChar(b, "SQL Server stand-in");
                b.Write(new byte[] { 16, 0, 0, 0 });
            });
            Done(w, 0xFD, 0, -1);
            return true;
        }

        /// <summary>
        /// Reads an sp_executesql call: returns its statement and puts each of its parameters into
        /// args by name.
        /// </summary>
        static string ExecuteSqlArguments(byte[] m, Dictionary<string, object> args)
        {
            // Any RPC request is read as sp_executesql, whatever procedure it names, and the
            // parameter-declaration argument is skipped. Values are therefore bound to SQLite as
            // sent, not converted to their declared types as SQL Server does.
            int p = BitConverter.ToInt32(m, 0);
            int nameLength = BitConverter.ToUInt16(m, p);
            p += 2 + (nameLength == 0xFFFF ? 2 : 2 * nameLength) + 2;
            string stmt = null;
            for (int index = 0; p < m.Length; index++)
            {
                string name = Encoding.Unicode.GetString(m, p + 1, 2 * m[p]);
                p += 1 + 2 * m[p] + 1;
                object value = ReadValue(m, ref p);
                if (index == 0)
                    stmt = (string)value;
                else if (index > 1)
                    args[name] = value;
            }
            return stmt;
        }

        static object ReadValue(byte[] m, ref int p)
        {
            byte type = m[p++];
            switch (type)
            {
                case 0x26:
                case 0x6D:
                case 0x68:
                case 0x6F:
                    {
                        // INTN, FLTN, BITN, DATETIMN: maximum length, then length and value.
                        int len = m[p + 1], at = p + 2;
                        p = at + len;
                        if (len == 0)
                            return DBNull.Value;
                        if (type == 0x26)
                            return len == 1 ? m[at] : len == 2 ? BitConverter.ToInt16(m, at) : len == 4 ? BitConverter.ToInt32(m, at) : BitConverter.ToInt64(m, at);
                        if (type == 0x6D)
                            return len == 4 ? BitConverter.ToSingle(m, at) : BitConverter.ToDouble(m, at);
                        if (type == 0x68)
                            return m[at] != 0 ? 1L : 0L;
                        return TSql.Text(TSql.Epoch.AddDays(BitConverter.ToInt32(m, at)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(m, at + 4) * 10 / 3.0)));
                    }
                case 0xE7:
                case 0xEF:
                case 0xA7:
                case 0xAF:
                    {
                        // NVARCHAR, NCHAR, VARCHAR, CHAR: maximum length and collation, then the value,
                        // in chunks (PLP) where the maximum length is 0xFFFF.
                        Encoding enc = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.GetEncoding(28591);
                        int max = BitConverter.ToUInt16(m, p);
                        p += 7;
                        MemoryStream value = new MemoryStream();
                        if (max != 0xFFFF)
                        {
                            int len = BitConverter.ToUInt16(m, p);
                            p += 2;
                            if (len == 0xFFFF)
                                return DBNull.Value;
                            value.Write(m, p, len);
                            p += len;
                        }
                        else
                        {
                            p += 8;
                            if (BitConverter.ToInt64(m, p - 8) == -1)
                                return DBNull.Value;
                            for (int len; (len = BitConverter.ToInt32(m, p)) != 0; p += len)
                            {
                                p += 4;
                                value.Write(m, p, len);
                            }
                            p += 4;
                        }
                        return enc.GetString(value.ToArray());
                    }
                default:
                    // Parameter types other than these, such as decimal, datetime2 or
                    // uniqueidentifier, are refused here, though SQL Server accepts them.
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
            }
        }

        void Execute(string sql, Dictionary<string, object> args, bool rpc, BinaryWriter w)
        {
            byte inner = rpc ? (byte)0xFF : (byte)0xFD, last = rpc ? (byte)0xFE : (byte)0xFD;
            Console.WriteLine("sql: " + Regex.Replace(sql, @"\s+", " ").Trim());
            // T-SQL's bare date parts become strings for the registered functions.
            sql = Regex.Replace(sql, @"\b(DATEADD|DATEDIFF|DATEPART|DATENAME)\s*\(\s*(\w+)\s*,", "$1('$2',", RegexOptions.IgnoreCase);
            // One lock covers every connection, so requests run one at a time, unlike on SQL
            // Server. Apart from the date functions, only statements that SQLite also accepts will
            // run.
            lock (this)
            {
                try
                {
                    using (SqliteCommand cmd = new SqliteCommand(sql, db))
                    {
                        foreach (KeyValuePair<string, object> a in args)
                            cmd.Parameters.AddWithValue(a.Key, a.Value);
                        using (SqliteDataReader r = cmd.ExecuteReader())
                        {
                            do
                            {
                                if (r.FieldCount > 0)
                                    Result(w, r, inner);
                            } while (r.NextResult());
                            if (rpc)
                            {
                                w.Write((byte)0x79);
                                w.Write(0);
                            }
                            Done(w, last, 0, r.RecordsAffected);
                        }
                    }
                }
                catch (Exception e)
                {
                    Error(w, last, 50000, 16, e.Message);
                }
            }
        }

        /// <summary>
        /// Writes one result set: column types come from the declared SQLite type, else from the
        /// values, so that a client's columns come out as they do from SQL Server.
        /// </summary>
        static void Result(BinaryWriter w, SqliteDataReader r, byte done)
        {
            List<object[]> rows = new List<object[]>();
            while (r.Read())
            {
                object[] row = new object[r.FieldCount];
                r.GetValues(row);
                rows.Add(row);
            }
            w.Write((byte)0x81);
            w.Write((ushort)r.FieldCount);
            Type[] types = new Type[r.FieldCount];
            for (int i = 0; i < types.Length; i++)
            {
                string decl = (r.GetDataTypeName(i) ?? "").ToLowerInvariant();
                object first = rows.Select(row => row[i]).FirstOrDefault(v => !(v is DBNull));
                // Only int, bigint, float, datetime and nvarchar(8000) columns are ever sent, and
                // each is marked nullable. A bit, decimal or other declared type is therefore sent
                // by its values as int, float or nvarchar, where SQL Server would send the
                // declared type and nullability, for example a Boolean for bit.
                types[i] = decl.Contains("date") || first is DateTime ? typeof(DateTime)
                    : decl.Contains("char") || decl.Contains("text") ? typeof(string)
                    : decl.Contains("bigint") ? typeof(long)
                    : decl.Contains("int") || first is long || first is int ? typeof(int)
                    : decl.Contains("float") || decl.Contains("real") || first is double ? typeof(double)
                    : typeof(string);
                w.Write(0);
                w.Write((ushort)1);
                if (types[i] == typeof(string))
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)8000);
                    w.Write(collation);
                }
                else
                    w.Write(new byte[] { types[i] == typeof(DateTime) ? (byte)0x6F : types[i] == typeof(double) ? (byte)0x6D : (byte)0x26, types[i] == typeof(int) ? (byte)4 : (byte)8 });
                BVarChar(w, r.GetName(i));
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                    Value(w, types[i], row[i]);
            }
            Done(w, done, 0x01, rows.Count);
        }

        static void Value(BinaryWriter w, Type t, object v)
        {
            if (t == typeof(string))
            {
                byte[] b = v is DBNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                w.Write(b == null ? (ushort)0xFFFF : (ushort)b.Length);
                if (b != null)
                    w.Write(b);
            }
            else if (v is DBNull)
                w.Write((byte)0);
            else if (t == typeof(int))
            {
                w.Write((byte)4);
                w.Write(Convert.ToInt32(v));
            }
            else if (t == typeof(long))
            {
                w.Write((byte)8);
                w.Write(Convert.ToInt64(v));
            }
            else if (t == typeof(double))
            {
                w.Write((byte)8);
                w.Write(Convert.ToDouble(v));
            }
            else
            {
                // Days since 1900-01-01, then three-hundredths of a second since midnight.
                DateTime d = TSql.Date(v);
                w.Write((byte)8);
                w.Write((int)(d.Date - TSql.Epoch).TotalDays);
                w.Write((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
            }
        }

        static void Done(BinaryWriter w, byte token, int status, long count)
        {
            w.Write(token);
            w.Write((ushort)(count >= 0 ? status | 0x10 : status));
            w.Write((ushort)0);
            w.Write(Math.Max(count, 0));
        }

        /// <summary>
        /// Writes an ERROR token and the DONE token (of the given kind) that ends the failed request.
        /// </summary>
        static void Error(BinaryWriter w, byte done, int number, byte severity, string message)
        {
            Token(w, 0xAA, b =>
            {
                b.Write(number);
                b.Write((byte)1);
                b.Write(severity);
                b.Write((ushort)message.Length);
                b.Write(Encoding.Unicode.GetBytes(message));
                BVarChar(b, "SQL Server stand-in");
                BVarChar(b, "");
                b.Write(1);
            });
            Done(w, done, 0x02, -1);
        }

        static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
        {
            MemoryStream ms = new MemoryStream();
            body(new BinaryWriter(ms));
            w.Write(token);
            w.Write((ushort)ms.Length);
            w.Write(ms.ToArray());
        }

        static void BVarChar(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }
    }

    /// <summary>
    /// T-SQL's date functions for SQLite. Dates are text as SQLite keeps them; a number as a date
    /// counts days from 1900-01-01, as SQL Server's date 0.
    /// </summary>
    static class TSql
    {
        public static readonly DateTime Epoch = new DateTime(1900, 1, 1);

        public static string Text(DateTime d)
        {
            return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static DateTime Date(object v)
        {
            return v is DateTime ? (DateTime)v : v is string ? DateTime.Parse((string)v, CultureInfo.InvariantCulture) : Epoch.AddDays(Convert.ToDouble(v));
        }

        public static string Part(object part)
        {
            switch (Convert.ToString(part).ToLowerInvariant())
            {
                case "yy": case "yyyy": return "year";
                case "mm": case "m": return "month";
                case "dd": case "d": return "day";
                case "hh": return "hour";
                case "mi": case "n": return "minute";
                case "ss": case "s": return "second";
                case "dw": return "weekday";
                default: return Convert.ToString(part).ToLowerInvariant();
            }
        }

        public static long Seconds(string part)
        {
            return part == "day" ? 86400 : part == "hour" ? 3600 : part == "minute" ? 60 : 1;
        }
    }

    [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
    class GetDate : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            // Gives the local time as text cut to whole seconds, while SQL Server's GETDATE is a
            // datetime with milliseconds.
            return TSql.Text(DateTime.Now);
        }
    }

    [SqliteFunction(Name = "DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
    class DateAdd : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            string part = TSql.Part(args[0]);
            DateTime d = TSql.Date(args[2]);
            int n = Convert.ToInt32(args[1]);
            // Any part other than year, month, day, hour, minute or second, for example week or
            // quarter, adds n seconds here, whereas SQL Server adds n of that part.
            return TSql.Text(part == "year" ? d.AddYears(n) : part == "month" ? d.AddMonths(n) : d.AddSeconds((double)n * TSql.Seconds(part)));
        }
    }

    [SqliteFunction(Name = "DATEDIFF", Arguments = 3, FuncType = FunctionType.Scalar)]
    class DateDiff : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            // Counts the boundaries of the date part crossed between the two dates.
            string part = TSql.Part(args[0]);
            DateTime a = TSql.Date(args[1]), b = TSql.Date(args[2]);
            if (part == "year")
                return b.Year - a.Year;
            if (part == "month")
                return 12 * (b.Year - a.Year) + b.Month - a.Month;
            // Parts other than year, month, day, hour, minute and second, for example week, are
            // counted in seconds here, while SQL Server counts boundaries of that part.
            return b.Ticks / TimeSpan.TicksPerSecond / TSql.Seconds(part) - a.Ticks / TimeSpan.TicksPerSecond / TSql.Seconds(part);
        }
    }

    [SqliteFunction(Name = "DATEPART", Arguments = 2, FuncType = FunctionType.Scalar)]
    class DatePart : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            DateTime d = TSql.Date(args[1]);
            switch (TSql.Part(args[0]))
            {
                case "year": return d.Year;
                case "month": return d.Month;
                case "day": return d.Day;
                case "hour": return d.Hour;
                case "minute": return d.Minute;
                case "second": return d.Second;
                case "weekday": return (int)d.DayOfWeek + 1;
                // This stub supports only these parts, while SQL Server also accepts others such
                // as quarter, dayofyear, week and millisecond.
                default: throw new ArgumentException("Unsupported date part " + args[0]);
            }
        }
    }

    [SqliteFunction(Name = "DATENAME", Arguments = 2, FuncType = FunctionType.Scalar)]
    class DateName : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            DateTime d = TSql.Date(args[1]);
            switch (TSql.Part(args[0]))
            {
                case "weekday": return d.DayOfWeek.ToString();
                case "month": return d.ToString("MMMM", CultureInfo.InvariantCulture);
                default: return Convert.ToString(new DatePart().Invoke(args));
            }
        }
    }
}
