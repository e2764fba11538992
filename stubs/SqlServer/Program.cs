// A stand-in for Microsoft SQL Server, for this project only ("Security": AccessLevelManagement
// and MivaBex talk to SQL Server through System.Data.SqlClient, and no SQL Server can be had here).
//
// What it carries: only what the two scripts, the three parts' calls and the tests use.
//  - TDS 7.4 on 127.0.0.1 (no TLS, no MARS): PRELOGIN, LOGIN7 (any user and password; a login to a
//    database it does not hold is refused with error 4060), SQL batches, RPC calls of stored
//    procedures by name ("sp_x;1": each numbered procedure is its own) and sp_executesql, with
//    parameters of the types the callers send (bigint, int, smallint, tinyint, bit, nvarchar and
//    nchar); result columns of those types, output parameters, return status, row counts, and
//    errors that reach the client as SqlException.
//  - Each database in one SQLite file (Microsoft.Data.Sqlite), DIR/<name>.sqlite, made once by
//    running the database's T-SQL script (split into batches at GO lines) and kept across restarts.
//  - The T-SQL these use: CREATE DATABASE, USE, CREATE TABLE (those types and datetime, which is
//    kept as text; IDENTITY, NOT NULL, DEFAULT (...), PRIMARY KEY), CREATE PROCEDURE name;N with
//    parameters (OUTPUT), and in bodies and batches: SET NOCOUNT, DECLARE, SET @v,
//    assignment SELECT, IF/ELSE, BEGIN/END, INSERT ... VALUES, UPDATE, DELETE, SELECT (joins,
//    WHERE, ORDER BY), RETURN, and GETDATE, ISNULL, LTRIM, RTRIM, @@ROWCOUNT. Control flow and
//    variables are run here; each data statement runs in SQLite after a small translation.
//    Text compares as SQL Server's default collation does (case-insensitive, trailing spaces ignored).
//
// What it does not: anything else, e.g. TLS, MARS, transactions, other types, other constraints,
// CAST, CASE, UNION, RAISERROR, WHILE, TRY/CATCH, temp tables, other system procedures.
//
// Usage: dotnet SqlServer.dll --port N --data DIR SCRIPT.sql [SCRIPT.sql ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    sealed class Server
    {
        readonly Dictionary<string, Db> dbs = new Dictionary<string, Db>(StringComparer.OrdinalIgnoreCase);

        public Db Find(string name) { lock (dbs) return dbs.TryGetValue(name, out var d) ? d : null; }

        public void Add(Db db) { lock (dbs) dbs[db.Name] = db; }

        /// <summary>Opens the database that the script names, creating it by running the script
        /// when its file does not exist yet.</summary>
        public void Load(string script, string dir)
        {
            var batches = Lexer.SplitGo(File.ReadAllText(script));
            string name = null;
            foreach (var b in batches)
            {
                var t = Lexer.Lex(b);
                if (t.Count >= 3 && t[0].Is("CREATE") && t[1].Is("DATABASE")) { name = t[2].S; break; }
            }
            if (name == null) throw new Exception(script + ": no CREATE DATABASE in the script");
            string path = Path.Combine(dir, name + ".sqlite");
            if (!File.Exists(path))
            {
                string tmp = path + ".tmp";
                File.Delete(tmp);
                var db = Db.Open(name, tmp);
                db.NonQuery("BEGIN");
                for (int i = 0; i < batches.Count; i++)
                {
                    try { RunScriptBatch(db, batches[i]); }
                    catch (Exception e)
                    {
                        db.Conn.Close(); File.Delete(tmp);
                        throw new Exception(script + ", batch " + (i + 1) + " (" + First(batches[i]) + "): " + e.Message);
                    }
                }
                db.NonQuery("COMMIT");
                db.Conn.Close();
                File.Move(tmp, path);
            }
            Add(Db.Open(name, path));
        }

        static string First(string batch)
        {
            foreach (var line in batch.Split('\n')) if (line.Trim().Length > 0 && !line.Trim().StartsWith("--")) return line.Trim();
            return "";
        }

        void RunScriptBatch(Db db, string batch)
        {
            var t = Lexer.Lex(batch);
            if (t.Count == 0) return;
            if (t[0].Is("CREATE") && t.Count > 1 && t[1].Is("DATABASE")) return;
            if (t[0].Is("CREATE") && t.Count > 1 && (t[1].Is("PROC") || t[1].Is("PROCEDURE"))) { db.AddProc(batch); return; }
            var ex = new Exec(db, new ScriptSink(), false) { FindDb = n => n.Equals(db.Name, StringComparison.OrdinalIgnoreCase) ? db : null };
            ex.Run(Parser.ParseBatch(t));
        }

        static int Main(string[] args)
        {
            int port = 0; string dir = null; var scripts = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
                else if (args[i] == "--data" && i + 1 < args.Length) dir = args[++i];
                else scripts.Add(args[i]);
            }
            if (port <= 0 || dir == null)
            {
                Console.Error.WriteLine("usage: SqlServer --port N --data DIR SCRIPT.sql [SCRIPT.sql ...]");
                return 2;
            }
            Directory.CreateDirectory(dir);
            var server = new Server();
            try
            {
                server.Add(Db.Open("master", ":memory:"));
                foreach (var s in scripts) server.Load(s, dir);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("SqlServer stand-in: " + e.Message);
                return 1;
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + port);
            while (true)
            {
                var c = listener.AcceptTcpClient();
                c.NoDelay = true;
                new Thread(() => new TdsSession(c, server).Serve()) { IsBackground = true }.Start();
            }
        }
    }
}
