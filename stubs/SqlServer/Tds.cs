// TDS 7.4 ([MS-TDS]) as far as Mono's System.Data.SqlClient uses it here: PRELOGIN without
// encryption, LOGIN7, SQLBatch, RPC (stored procedures by name, sp_executesql) and attention
// answered; replies as tabular-result token streams.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Reads little-endian TDS values from a message.</summary>
    sealed class Reader
    {
        readonly byte[] b; public int P;
        public Reader(byte[] data, int pos = 0) { b = data; P = pos; }
        public bool AtEnd => P >= b.Length;
        public byte U8() => b[P++];
        public ushort U16() { var v = BitConverter.ToUInt16(b, P); P += 2; return v; }
        public uint U32() { var v = BitConverter.ToUInt32(b, P); P += 4; return v; }
        public byte[] Bytes(int n) { var r = new byte[n]; Array.Copy(b, P, r, 0, n); P += n; return r; }
        public string Uni(int chars) { var s = Encoding.Unicode.GetString(b, P, chars * 2); P += chars * 2; return s; }
        public byte Peek() => b[P];
    }

    /// <summary>Builds a token stream (little-endian).</summary>
    sealed class Writer
    {
        public readonly MemoryStream Ms = new MemoryStream();
        public void U8(int v) => Ms.WriteByte((byte)v);
        public void U16(int v) { U8(v); U8(v >> 8); }
        public void U32(uint v) { Ms.Write(BitConverter.GetBytes(v), 0, 4); }
        public void I32(int v) { Ms.Write(BitConverter.GetBytes(v), 0, 4); }
        public void I64(long v) { Ms.Write(BitConverter.GetBytes(v), 0, 8); }
        public void Bytes(byte[] v) => Ms.Write(v, 0, v.Length);
        public void BVarchar(string s) { s = s ?? ""; U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarchar(string s) { s = s ?? ""; U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public byte[] ToArray() => Ms.ToArray();
    }

    sealed class TdsSession : ISink
    {
        // SQL_Latin1_General_CP1_CI_AS
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        const string ServerName = "SqlServerStandIn";

        readonly TcpClient client;
        readonly NetworkStream net;
        readonly Server server;
        int packetSize = 4096;
        byte packetId;
        Db db;
        Writer w = new Writer();
        bool failed;

        public TdsSession(TcpClient c, Server s) { client = c; net = c.GetStream(); server = s; }

        // ------------------------------------------------------------ packets

        bool ReadFull(byte[] buf, int n)
        {
            int got = 0;
            while (got < n) { int k = net.Read(buf, got, n - got); if (k <= 0) return false; got += k; }
            return true;
        }

        /// <summary>One message: the payloads of packets up to the one marked end-of-message.</summary>
        (byte Type, byte[] Data)? ReadMessage()
        {
            var ms = new MemoryStream(); var hdr = new byte[8]; byte type = 0;
            while (true)
            {
                if (!ReadFull(hdr, 8)) return null;
                type = hdr[0];
                int len = (hdr[2] << 8) | hdr[3];
                if (len < 8) return null;
                var body = new byte[len - 8];
                if (!ReadFull(body, body.Length)) return null;
                ms.Write(body, 0, body.Length);
                if ((hdr[1] & 0x01) != 0) break;
            }
            return (type, ms.ToArray());
        }

        void Send(byte type, byte[] data)
        {
            int max = packetSize - 8, off = 0;
            do
            {
                int n = Math.Min(max, data.Length - off);
                bool last = off + n >= data.Length;
                var pkt = new byte[n + 8];
                pkt[0] = type; pkt[1] = (byte)(last ? 1 : 0);
                pkt[2] = (byte)((n + 8) >> 8); pkt[3] = (byte)(n + 8);
                pkt[4] = 0; pkt[5] = 0x33; pkt[6] = ++packetId; pkt[7] = 0;
                Array.Copy(data, off, pkt, 8, n);
                net.Write(pkt, 0, pkt.Length);
                off += n;
            } while (off < data.Length);
        }

        void Flush() { Send(0x04, w.ToArray()); w = new Writer(); failed = false; }

        public void Serve()
        {
            try
            {
                while (true)
                {
                    var m = ReadMessage();
                    if (m == null) break;
                    var (type, data) = m.Value;
                    switch (type)
                    {
                        // The client's PRELOGIN payload is ignored and the same fixed reply goes
                        // back every time, with encryption refused, whereas SQL Server reads the
                        // client's options, such as its encryption request, before answering.
                        case 0x12: PreLogin(); break;
                        case 0x10: if (!Login(data)) return; break;
                        case 0x01: Batch(data); break;
                        case 0x03: Rpc(data); break;
                        case 0x06: Done(0xFD, 0x20, 0); Flush(); break;
                        default:
                            Error(new SqlError("TDS packet type " + type + " is not carried by the SQL Server stand-in.", 4002), "");
                            Done(0xFD, 0x02, 0); Flush(); break;
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally { client.Close(); }
        }

        // ------------------------------------------------------------ login

        void PreLogin()
        {
            // options: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS; then the data
            var opts = new (byte Token, byte[] Data)[]
            {
                (0, new byte[] { 11, 0, 0x08, 0x34, 0, 0 }), (1, new byte[] { 0x02 }), (2, new byte[] { 0 }),
                (3, new byte[4]), (4, new byte[] { 0 }),
            };
            var x = new Writer(); int off = opts.Length * 5 + 1;
            foreach (var o in opts) { x.U8(o.Token); x.U8(off >> 8); x.U8(off); x.U8(o.Data.Length >> 8); x.U8(o.Data.Length); off += o.Data.Length; }
            x.U8(0xFF);
            foreach (var o in opts) x.Bytes(o.Data);
            Send(0x04, x.ToArray());
        }

        bool Login(byte[] d)
        {
            var r = new Reader(d);
            string Str(int at) { r.P = at; int ib = r.U16(), cch = r.U16(); r.P = ib; return r.Uni(cch); }
            r.P = 8; int wanted = (int)r.U32();
            string user = Str(40), dbName = Str(68);
            if (string.IsNullOrEmpty(dbName)) dbName = "master";
            // Only the database name decides whether the login succeeds; the user name appears
            // only in the failure message and no password is checked, unlike SQL Server, which
            // authenticates the login.
            var target = server.Find(dbName);
            if (target == null)
            {
                Error(new SqlError("Cannot open database \"" + dbName + "\" requested by the login. The login failed.", 4060, 11, 1), "");
                Error(new SqlError("Login failed for user '" + user + "'.", 18456, 14, 1), "");
                Done(0xFD, 0x02, 0); Flush();
                return false;
            }
            db = target;
            EnvChange(1, db.Name, "master");
            var e = new Writer(); e.U8(7); e.U8(5); e.Bytes(Collation); e.U8(0); Token(0xE3, e);
            EnvChange(2, "us_english", "");
            var a = new Writer();
            a.U8(1); a.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); a.BVarchar("Microsoft SQL Server"); a.Bytes(new byte[] { 11, 0, 0x08, 0x34 });
            Token(0xAD, a);
            int size = wanted >= 512 && wanted <= 32767 ? wanted : 4096;
            EnvChange(4, size.ToString(CultureInfo.InvariantCulture), "4096");
            Done(0xFD, 0, 0);
            Flush();
            packetSize = size;
            return true;
        }

        // ------------------------------------------------------------ tokens

        void Token(byte type, Writer body) { w.U8(type); var b = body.ToArray(); w.U16(b.Length); w.Bytes(b); }

        void EnvChange(int type, string nv, string ov) { var e = new Writer(); e.U8(type); e.BVarchar(nv); e.BVarchar(ov); Token(0xE3, e); }

        void Done(byte token, int status, long count, int curCmd = 0) { w.U8(token); w.U16(status); w.U16(curCmd); w.I64(count); }

        void Error(SqlError e, string proc)
        {
            var x = new Writer();
            // The line number is always written as 1, whereas SQL Server reports the line within
            // the batch or procedure where the error arose.
            x.I32(e.Number); x.U8(e.State); x.U8(e.Class); x.UsVarchar(e.Message); x.BVarchar(ServerName); x.BVarchar(proc ?? ""); x.I32(1);
            Token(0xAA, x);
            failed = true;
        }

        void TypeInfo(SqlType t)
        {
            // Every column kind other than Int and Bit is described as nvarchar here, whereas SQL
            // Server describes each column with its own type.
            switch (t.Kind)
            {
                case Kind.Int: w.U8(0x26); w.U8(t.IntSize); break;
                case Kind.Bit: w.U8(0x68); w.U8(1); break;
                default: w.U8(0xE7); w.U16(t.Len > 0 && t.Len <= 4000 ? t.Len * 2 : 8000); w.Bytes(Collation); break;
            }
        }

        void Value(SqlType t, object v)
        {
            if (v is DBNull) v = null;
            if (t.Kind == Kind.Text)
            {
                if (v == null) { w.U16(0xFFFF); return; }
                string s = (string)Exec.Coerce(v, t);
                if (t.FixedChar && t.Len > 0 && s.Length < t.Len) s = s.PadRight(t.Len);
                // Strings longer than 4000 characters are cut to 4000, whereas SQL Server sends
                // nvarchar(max) values whole.
                if (s.Length > 4000) s = s.Substring(0, 4000);
                w.U16(s.Length * 2); w.Bytes(Encoding.Unicode.GetBytes(s));
                return;
            }
            if (v == null) { w.U8(0); return; }
            v = Exec.Coerce(v, t);
            switch (t.Kind)
            {
                case Kind.Int:
                    {
                        long l = (long)v; w.U8(t.IntSize);
                        for (int i = 0; i < t.IntSize; i++) w.U8((int)(l >> (8 * i)));
                        break;
                    }
                case Kind.Bit: w.U8(1); w.U8((long)v != 0 ? 1 : 0); break;
            }
        }

        // ISink
        public void Result(List<Column> cols, List<object[]> rows)
        {
            w.U8(0x81); w.U16(cols.Count);
            foreach (var c in cols) { w.U32(0); w.U16(0x0001 | 0x0008); TypeInfo(c.Type); w.BVarchar(c.Name); }
            foreach (var row in rows)
            {
                w.U8(0xD1);
                for (int i = 0; i < cols.Count; i++) Value(cols[i].Type, row[i]);
            }
        }

        // CurCmd as SQL Server sends it; the client counts rows affected only for non-SELECT statements
        public void Done(bool inProc, bool withCount, long count, string verb) =>
            Done(inProc ? (byte)0xFF : (byte)0xFD, 0x01 | (withCount ? 0x10 : 0), count,
                 verb == "SELECT" ? 0xC1 : verb == "INSERT" ? 0xC3 : verb == "DELETE" ? 0xC4 : 0xC5);
        void ISink.Error(SqlError e, string proc) => Error(e, proc);
        public void DatabaseChanged(string o, string n) => EnvChange(1, n, o);

        // ------------------------------------------------------------ requests

        static int SkipHeaders(byte[] d)
        {
            if (d.Length < 4) return 0;
            uint total = BitConverter.ToUInt32(d, 0);
            return total >= 4 && total <= d.Length ? (int)total : 0;
        }

        void Batch(byte[] d)
        {
            int at = SkipHeaders(d);
            string text = Encoding.Unicode.GetString(d, at, d.Length - at);
            lock (db.Lock)
            {
                var ex = new Exec(db, this, false) { FindDb = server.Find };
                try
                {
                    var block = Parser.ParseBatch(Lexer.Lex(text));
                    db.NonQuery("BEGIN");
                    // The whole batch runs in one transaction that is committed even when a
                    // statement fails, whereas SQL Server in autocommit mode commits each
                    // statement on its own.
                    try { ex.Run(block); } finally { db.NonQuery("COMMIT"); }
                }
                catch (SqlError e) { Error(e, ""); }
                db = ex.Db;
            }
            Done(0xFD, failed ? 0x02 : 0, 0);
            Flush();
        }

        void Rpc(byte[] d)
        {
            var r = new Reader(d, SkipHeaders(d));
            while (!r.AtEnd)
            {
                string name;
                int nameLen = r.U16();
                // Only the procedure id for sp_executesql is recognized here. Any other id becomes
                // a name that is then not found, whereas SQL Server also serves ids such as
                // sp_prepare and sp_execute.
                if (nameLen == 0xFFFF) { int id = r.U16(); name = id == 10 ? "sp_executesql" : "#" + id; }
                else name = r.Uni(nameLen);
                // The option flags are read and ignored, whereas SQL Server acts on them, for
                // example by leaving out metadata when the client asks.
                r.U16(); // option flags
                var args = new List<Exec.Arg>();
                while (!r.AtEnd && r.Peek() != 0x80 && r.Peek() != 0xFF && r.Peek() != 0xFE)
                {
                    var a = new Exec.Arg { Name = r.Uni(r.U8()) };
                    byte status = r.U8();
                    a.ByRef = (status & 0x01) != 0; a.Default = (status & 0x02) != 0;
                    a.Value = ParamValue(r);
                    args.Add(a);
                }
                if (!r.AtEnd) r.U8(); // batch separator
                CallOne(name, args);
            }
            Flush();
        }

        void CallOne(string name, List<Exec.Arg> args)
        {
            lock (db.Lock)
            {
                var ex = new Exec(db, this, true);
                List<(int, string, SqlType, object)> outs = null;
                db.NonQuery("BEGIN");
                try
                {
                    string norm = Parser.NormalizeProcName(name);
                    if (norm == "sp_executesql;1")
                    {
                        if (args.Count == 0 || !(args[0].Value is string sql)) throw new SqlError("Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.", 214);
                        var ps = Parser.ParseParamDecl(args.Count > 1 ? args[1].Value as string : "");
                        var block = Parser.ParseBatch(Lexer.Lex(sql));
                        var rest = args.Skip(2).ToList();
                        var o = ex.Call("sp_executesql", ps, block, rest);
                        outs = o.Select(x => (x.Ordinal + 2, x.Name, x.Type, x.Value)).ToList();
                    }
                    else if (db.Procs.TryGetValue(norm, out var proc))
                        outs = ex.Call(name, proc.Params, proc.Body, args);
                    else throw new SqlError("Could not find stored procedure '" + name + "'.", 2812);
                    w.U8(0x79); w.I32(ex.ReturnValue);
                    foreach (var (ord, pname, type, value) in outs)
                    {
                        w.U8(0xAC); w.U16(ord); w.BVarchar(pname.StartsWith("@") ? pname : "@" + pname); w.U8(0x01);
                        w.U32(0); w.U16(0x0001); TypeInfo(type); Value(type, value);
                    }
                }
                catch (SqlError e) { Error(e, name); }
                finally { db.NonQuery("COMMIT"); }
            }
            Done(0xFE, failed ? 0x02 : 0, 0);
        }

        /// <summary>An RPC parameter's value as the engine holds values, read past its TYPE_INFO; the
        /// procedure's declared types apply. Only the types the client sends for this project's
        /// parameters: bigint, int, smallint, tinyint, bit, and nvarchar and nchar up to 4000 characters.</summary>
        static object ParamValue(Reader r)
        {
            byte tt = r.U8();
            switch (tt)
            {
                case 0x26: // INTN
                    {
                        r.U8();
                        int len = r.U8();
                        if (len == 0) return null;
                        var b = r.Bytes(len);
                        return len == 1 ? b[0] : len == 2 ? BitConverter.ToInt16(b, 0) : len == 4 ? BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
                    }
                case 0x68: // BITN
                    {
                        r.U8();
                        int len = r.U8();
                        return len == 0 ? null : (object)(r.U8() != 0 ? 1L : 0L);
                    }
                case 0xE7: case 0xEF: // NVARCHAR, NCHAR
                    {
                        r.U16(); r.Bytes(5);
                        int len = r.U16();
                        return len == 0xFFFF ? null : Encoding.Unicode.GetString(r.Bytes(len));
                    }
                default:
                    // A parameter of any other type ends the request with this error, whereas SQL
                    // Server accepts parameters of all its types.
                    throw new SqlError("Parameter type 0x" + tt.ToString("X2") + " is not carried by the SQL Server stand-in.", 8016);
            }
        }
    }
}
