// The databases (one SQLite file each) and the interpreter that runs T-SQL statements and
// stored procedures' bodies: control flow and variables here, data statements in SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    sealed class Column { public string Name; public SqlType Type; }

    /// <summary>Where statements send what SQL Server would send: result sets, DONE counts, errors.</summary>
    interface ISink
    {
        void Result(List<Column> cols, List<object[]> rows);
        void Done(bool inProc, bool withCount, long count, string verb);
        void Error(SqlError e, string proc);
        void DatabaseChanged(string oldName, string newName);
    }

    /// <summary>Running a script: nothing goes back to a client; an error stops the script.</summary>
    sealed class ScriptSink : ISink
    {
        public void Result(List<Column> cols, List<object[]> rows) { }
        public void Done(bool inProc, bool withCount, long count, string verb) { }
        public void Error(SqlError e, string proc) => throw e;
        public void DatabaseChanged(string o, string n) { }
    }

    sealed class Db
    {
        public string Name;
        public SqliteConnection Conn;
        public Dictionary<string, Proc> Procs = new Dictionary<string, Proc>();
        public readonly object Lock = new object();

        /// <summary>SQL Server's default collation: case-insensitive, trailing spaces ignored.</summary>
        static int Compare(string a, string b) =>
            string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase);

        public static Db Open(string name, string path)
        {
            var db = new Db { Name = name };
            db.Conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
            db.Conn.Open();
            db.Conn.CreateCollation("SQLCI", Compare);
            db.NonQuery("CREATE TABLE IF NOT EXISTS __procs(name TEXT PRIMARY KEY, src TEXT)");
            db.NonQuery("CREATE TABLE IF NOT EXISTS __identity(tbl TEXT PRIMARY KEY, col TEXT, last INTEGER, incr INTEGER)");
            using (var c = db.Conn.CreateCommand())
            {
                c.CommandText = "SELECT name, src FROM __procs";
                using (var r = c.ExecuteReader())
                    while (r.Read()) db.Procs[r.GetString(0)] = Parser.ParseProc(Lexer.Lex(r.GetString(1)));
            }
            return db;
        }

        public void NonQuery(string sql, params (string, object)[] ps)
        {
            using (var c = Conn.CreateCommand())
            {
                c.CommandText = sql;
                foreach (var (n, v) in ps) c.Parameters.AddWithValue(n, v ?? DBNull.Value);
                c.ExecuteNonQuery();
            }
        }

        public void AddProc(string src)
        {
            var proc = Parser.ParseProc(Lexer.Lex(src));
            NonQuery("INSERT OR REPLACE INTO __procs(name, src) VALUES (@n, @s)", ("@n", proc.Name), ("@s", src));
            Procs[proc.Name] = proc;
        }

        /// <summary>CREATE TABLE in T-SQL → CREATE TABLE in SQLite, keeping each column's T-SQL type
        /// as its declared type; IDENTITY columns are numbered by a trigger.</summary>
        public void CreateTable(List<Tok> t)
        {
            int i = 0;
            var nameToks = new List<Tok> { t[i++] };
            while (i < t.Count && t[i].IsOp(".")) { nameToks.Add(t[i++]); nameToks.Add(t[i++]); }
            string table = nameToks[nameToks.Count - 1].S;
            if (i >= t.Count || !t[i].IsOp("(")) throw new SqlError("Incorrect syntax in CREATE TABLE " + table + ".", 102, 15);
            int close = Translator.Match(t, i);
            var defs = new List<string>();
            string identCol = null; long seed = 1, incr = 1;
            foreach (var item in Translator.SplitCommas(t, i + 1, close))
            {
                int k = 0;
                if (item.Count == 0) continue;
                if (item[0].Is("CONSTRAINT")) k = 2;
                if (item[k].Is("PRIMARY"))
                {
                    int open = item.FindIndex(x => x.IsOp("("));
                    var cols = Translator.SplitCommas(item, open + 1, Translator.Match(item, open))
                        .Select(c => "\"" + c[0].S + "\"");
                    defs.Add("PRIMARY KEY (" + string.Join(", ", cols) + ")");
                    continue;
                }
                string col = item[0].S;
                int typeEnd = 2;
                if (item.Count > 2 && item[2].IsOp("(")) typeEnd = Translator.Match(item, 2) + 1;
                var ty = new Parser(item.GetRange(1, typeEnd - 1)).ParseType();
                var sb = new StringBuilder("\"" + col + "\" " + ty.Decl);
                if (ty.Kind == Kind.Text) sb.Append(" COLLATE SQLCI");
                bool isIdent = false;
                for (k = typeEnd; k < item.Count; k++)
                {
                    var x = item[k];
                    if (x.Is("IDENTITY"))
                    {
                        isIdent = true; identCol = col;
                        if (k + 1 < item.Count && item[k + 1].IsOp("("))
                        {
                            int c = Translator.Match(item, k + 1);
                            var a = Translator.SplitCommas(item, k + 2, c);
                            seed = long.Parse(string.Concat(a[0].Select(z => z.S)), CultureInfo.InvariantCulture);
                            incr = long.Parse(string.Concat(a[1].Select(z => z.S)), CultureInfo.InvariantCulture);
                            k = c;
                        }
                    }
                    else if (x.Is("NOT") && k + 1 < item.Count && item[k + 1].Is("NULL")) { if (!isIdent) sb.Append(" NOT NULL"); k++; }
                    else if (x.Is("NULL")) { }
                    else if (x.Is("PRIMARY")) { sb.Append(" PRIMARY KEY"); k++; }
                    else if (x.Is("DEFAULT") && k + 1 < item.Count && item[k + 1].IsOp("("))
                    {
                        int c = Translator.Match(item, k + 1);
                        sb.Append(" DEFAULT (").Append(Translator.Tr(item.GetRange(k + 1, c - k), new HashSet<string>(), false)).Append(')');
                        k = c;
                    }
                    else throw new SqlError("CREATE TABLE " + table + ": '" + x + "' is not carried by the SQL Server stand-in.", 102, 15);
                }
                defs.Add(sb.ToString());
            }
            NonQuery("CREATE TABLE \"" + table + "\" (\n  " + string.Join(",\n  ", defs) + ")");
            if (identCol != null)
            {
                NonQuery("INSERT INTO __identity(tbl, col, last, incr) VALUES (@t, @c, @l, @i)",
                    ("@t", table.ToLowerInvariant()), ("@c", identCol), ("@l", seed - incr), ("@i", incr));
                string q = "\"" + table + "\"", c = "\"" + identCol + "\"", tl = "'" + table.ToLowerInvariant().Replace("'", "''") + "'";
                // Numbering is done by an AFTER INSERT trigger. An explicit value in the IDENTITY
                // column is kept and raises the counter through MAX, whereas SQL Server refuses
                // explicit values there unless IDENTITY_INSERT is on.
                NonQuery("CREATE TRIGGER \"" + table + "__identity\" AFTER INSERT ON " + q + " BEGIN " +
                    "UPDATE __identity SET last = CASE WHEN NEW." + c + " IS NULL THEN last + incr ELSE MAX(last, NEW." + c + ") END WHERE tbl = " + tl + "; " +
                    "UPDATE " + q + " SET " + c + " = (SELECT last FROM __identity WHERE tbl = " + tl + ") WHERE rowid = NEW.rowid AND NEW." + c + " IS NULL; END");
            }
        }
    }

    sealed class Var { public SqlType Type; public object Value; }

    /// <summary>One request's run: a batch, a procedure call, or a script's batch.</summary>
    sealed class Exec
    {
        readonly ISink sink;
        public Db Db;
        public readonly bool InProc;
        public readonly Dictionary<string, Var> Vars = new Dictionary<string, Var>();
        public string ProcName = "";
        public Func<string, Db> FindDb;
        bool nocount, returned;
        long rowcount;
        public int ReturnValue;
        public bool Failed;

        public Exec(Db db, ISink sink, bool inProc) { Db = db; this.sink = sink; InProc = inProc; }

        /// <summary>Runs the statements; an error stops the run and reaches the sink.</summary>
        public void Run(Block b)
        {
            try { Do(b); }
            catch (SqlError e) { Failed = true; sink.Error(e, ProcName); }
            catch (SqliteException e) { Failed = true; sink.Error(Translate(e), ProcName); }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            { Failed = true; sink.Error(new SqlError("Conversion failed: " + e.Message, 245), ProcName); }
        }

        static SqlError Translate(SqliteException e)
        {
            string m = e.Message;
            // The error numbers follow SQL Server's (2627, 515, 208, 207), but the message text
            // carries SQLite's wording. Every other SQLite failure becomes 50000.
            if (m.Contains("UNIQUE constraint failed")) return new SqlError("Violation of PRIMARY KEY or UNIQUE constraint: cannot insert duplicate key (" + m + ").", 2627, 14);
            if (m.Contains("NOT NULL constraint failed")) return new SqlError("Cannot insert the value NULL into column (" + m + "); column does not allow nulls.", 515);
            int at = m.IndexOf("no such table: ", StringComparison.Ordinal);
            if (at >= 0) return new SqlError("Invalid object name '" + m.Substring(at + 15).TrimEnd('\'', '.') + "'.", 208);
            at = m.IndexOf("no such column: ", StringComparison.Ordinal);
            if (at >= 0) return new SqlError("Invalid column name '" + m.Substring(at + 16).TrimEnd('\'', '.') + "'.", 207);
            return new SqlError(m, 50000, 16);
        }

        void Do(Stmt s)
        {
            if (returned) return;
            switch (s)
            {
                case Block b:
                    foreach (var x in b.Body) { Do(x); if (returned) return; }
                    break;
                case IfStmt i:
                    if (EvalBool(i.Cond)) Do(i.Then);
                    else if (i.Else != null) Do(i.Else);
                    break;
                case DeclareStmt d:
                    foreach (var (name, type) in d.Vars)
                    {
                        if (Vars.ContainsKey(name)) throw new SqlError("The variable name '" + name + "' has already been declared.", 134, 15);
                        Vars[name] = new Var { Type = type };
                    }
                    break;
                case SetVarStmt sv:
                    {
                        var v = GetVar(sv.Var);
                        v.Value = Coerce(Eval(sv.Expr), v.Type);
                        rowcount = 1;
                        break;
                    }
                case AssignSelectStmt a: AssignSelect(a); break;
                case DataStmt q:
                    if (q.Verb == "SELECT") Select(q); else Modify(q);
                    break;
                case ReturnStmt r:
                    ReturnValue = r.Expr == null ? 0 : (int)(Coerce(Eval(r.Expr), SqlType.Int) is long l ? l : 0);
                    returned = true;
                    break;
                case NoCountStmt n: nocount = n.On; break;
                case UseStmt u:
                    {
                        var db = FindDb?.Invoke(u.Db) ?? throw new SqlError("Database '" + u.Db + "' does not exist. Make sure that the name is entered correctly.", 911);
                        sink.DatabaseChanged(Db.Name, db.Name); Db = db;
                        break;
                    }
                case CreateTableStmt ct: Db.CreateTable(ct.Toks); break;
                default: throw new SqlError("Statement not carried: " + s.GetType().Name);
            }
        }

        Var GetVar(string name) =>
            Vars.TryGetValue(name, out var v) ? v : throw new SqlError("Must declare the scalar variable \"" + name + "\".", 137, 15);

        SqliteCommand Cmd(string sql, ISet<string> used)
        {
            var c = Db.Conn.CreateCommand();
            c.CommandText = sql;
            foreach (var v in used)
            {
                if (v == "@@rowcount") c.Parameters.AddWithValue("@__rowcount", rowcount);
                else c.Parameters.AddWithValue(v, GetVar(v).Value ?? DBNull.Value);
            }
            return c;
        }

        object Eval(List<Tok> e)
        {
            var used = new HashSet<string>();
            using (var c = Cmd("SELECT " + Translator.Tr(e, used), used))
            {
                var r = c.ExecuteScalar();
                return r is DBNull ? null : r;
            }
        }

        bool EvalBool(List<Tok> cond)
        {
            var used = new HashSet<string>();
            using (var c = Cmd("SELECT CASE WHEN " + Translator.Tr(cond, used) + " THEN 1 ELSE 0 END", used))
                return Convert.ToInt64(c.ExecuteScalar()) == 1;
        }

        void AssignSelect(AssignSelectStmt a)
        {
            var used = new HashSet<string>();
            string sql = "SELECT " + string.Join(",", a.Exprs.Select(e => Translator.Tr(e, used))) + " " + Translator.Tr(a.Rest, used);
            var targets = a.Vars.Select(GetVar).ToList();
            long n = 0;
            using (var c = Cmd(sql, used))
            using (var r = c.ExecuteReader())
                while (r.Read())
                {
                    n++;
                    for (int i = 0; i < targets.Count; i++)
                        targets[i].Value = Coerce(r.IsDBNull(i) ? null : r.GetValue(i), targets[i].Type);
                }
            rowcount = n;
        }

        void Select(DataStmt q)
        {
            var used = new HashSet<string>();
            string sql = "SELECT " + Translator.Tr(q.Toks, used);
            var rows = new List<object[]>();
            var cols = new List<Column>();
            string[] decls = null;
            using (var c = Cmd(sql, used))
            using (var r = c.ExecuteReader())
            {
                int n = r.FieldCount;
                string[] Decls()
                {
                    var d = new string[n];
                    for (int i = 0; i < n; i++) { try { d[i] = r.GetDataTypeName(i); } catch (Exception) { d[i] = null; } }
                    return d;
                }
                while (r.Read())
                {
                    if (decls == null) decls = Decls();
                    var row = new object[n];
                    for (int i = 0; i < n; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                    rows.Add(row);
                }
                if (decls == null) decls = Decls();
                for (int i = 0; i < n; i++)
                {
                    string name = r.GetName(i);
                    // Any name holding one of these characters is blanked, so an alias such as
                    // [a-b] also comes back empty. SQL Server would return it as a-b.
                    if (name.IndexOfAny("()'+-*/=<>,|@\"".ToCharArray()) >= 0 || name.Length == 0 || char.IsDigit(name[0])) name = "";
                    cols.Add(new Column { Name = name, Type = SqlType.FromDecl(decls[i]) ?? FromValues(rows, i) });
                }
            }
            rowcount = rows.Count;
            sink.Result(cols, rows);
            sink.Done(InProc, !nocount, rows.Count, "SELECT");
        }

        static SqlType FromValues(List<object[]> rows, int i)
        {
            SqlType t = null;
            foreach (var row in rows)
            {
                var v = row[i];
                if (v is string) return SqlType.NVarChar;
                // With no declared type, the column's type is guessed from its values. Any string
                // makes it nvarchar, longs give int or bigint by range, and an all-null column
                // gives int. Doubles are ignored, where SQL Server would report float or decimal.
                if (v is long l && t != SqlType.BigInt) t = l > int.MaxValue || l < int.MinValue ? SqlType.BigInt : SqlType.Int;
            }
            return t ?? SqlType.Int;
        }

        void Modify(DataStmt q)
        {
            var used = new HashSet<string>();
            string head = Translator.Tr(q.Head, used), body = Translator.Tr(q.Toks, used);
            string sql = q.Verb == "INSERT" ? "INSERT INTO " + head + " " + body
                       : q.Verb == "UPDATE" ? "UPDATE " + head + " SET " + body
                       : "DELETE FROM " + head + " " + body;
            long n;
            using (var c = Cmd(sql, used)) n = c.ExecuteNonQuery();
            rowcount = n;
            if (!nocount) sink.Done(InProc, true, n, q.Verb);
        }

        // ------------------------------------------------------------ values

        /// <summary>A value converted to a declared type, as SQL Server converts on assignment.
        /// Values are kept as SQLite holds them: long, string, or null.</summary>
        public static object Coerce(object v, SqlType t)
        {
            if (v == null || v is DBNull) return null;
            switch (t.Kind)
            {
                case Kind.Int:
                    {
                        long l = v is long x ? x : v is double d ? (long)Math.Truncate(d) : ParseLong(v);
                        long min = t.IntSize == 1 ? 0 : t.IntSize == 2 ? short.MinValue : t.IntSize == 4 ? int.MinValue : long.MinValue;
                        long max = t.IntSize == 1 ? 255 : t.IntSize == 2 ? short.MaxValue : t.IntSize == 4 ? int.MaxValue : long.MaxValue;
                        if (l < min || l > max) throw new SqlError("Arithmetic overflow error converting expression to data type " + t.Name + ".", 8115);
                        return l;
                    }
                case Kind.Bit:
                    return (v is long b ? b : ParseLong(v)) != 0 ? 1L : 0L;
                default:
                    {
                        // nchar values are not space-padded to their length here, as they are in
                        // SQL Server.
                        string s = v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture);
                        if (t.Len > 0 && s.Length > t.Len) s = s.Substring(0, t.Len);
                        return s;
                    }
            }
        }

        static long ParseLong(object v)
        {
            string s = Convert.ToString(v, CultureInfo.InvariantCulture).Trim();
            if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
            throw new SqlError("Conversion failed when converting the value '" + s + "' to data type int.", 245);
        }

        // ------------------------------------------------------------ procedures

        public sealed class Arg { public string Name; public bool ByRef; public bool Default; public object Value; }

        /// <summary>Binds the caller's arguments to the procedure's parameters (by name, or by
        /// position when unnamed) and runs its body. Returns each by-ref argument's final value.</summary>
        public List<(int Ordinal, string Name, SqlType Type, object Value)> Call(string displayName, List<ProcParam> ps, Block body, List<Arg> args)
        {
            ProcName = displayName;
            var outs = new List<(int, string, SqlType, object)>();
            try
            {
                var bound = new Dictionary<string, Arg>();
                for (int i = 0; i < args.Count; i++)
                {
                    var a = args[i];
                    // Unnamed arguments may follow named ones here, and a parameter named twice
                    // keeps its last argument. SQL Server rejects both cases.
                    string n = string.IsNullOrEmpty(a.Name) ? (i < ps.Count ? ps[i].Name : null) : a.Name.ToLowerInvariant();
                    if (n != null && !n.StartsWith("@")) n = "@" + n;
                    if (n == null || !ps.Any(p => p.Name == n))
                    {
                        if (n == null) throw new SqlError("Procedure or function " + displayName + " has too many arguments specified.", 8144);
                        throw new SqlError(a.Name + " is not a parameter for procedure " + displayName + ".", 8145);
                    }
                    bound[n] = a;
                }
                foreach (var p in ps)
                {
                    object val;
                    if (bound.TryGetValue(p.Name, out var a) && !a.Default) val = Coerce(a.Value, p.Type);
                    else if (a != null && a.ByRef) val = null;
                    else throw new SqlError("Procedure or function '" + displayName + "' expects parameter '" + p.Name + "', which was not supplied.", 201);
                    Vars[p.Name] = new Var { Type = p.Type, Value = val };
                }
            }
            catch (SqlError e) { Failed = true; sink.Error(e, displayName); return outs; }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            { Failed = true; sink.Error(new SqlError("Error converting data type for a parameter of " + displayName + ": " + e.Message, 8114), displayName); return outs; }
            Run(body);
            for (int i = 0; i < args.Count; i++)
            {
                if (!args[i].ByRef) continue;
                string n = string.IsNullOrEmpty(args[i].Name) ? ps[i].Name : args[i].Name.ToLowerInvariant();
                if (!n.StartsWith("@")) n = "@" + n;
                var v = Vars[n];
                outs.Add((i, args[i].Name ?? n, v.Type, v.Value));
            }
            return outs;
        }
    }
}
