// T-SQL text: the lexer, the declared types, the statement parser and the translation of
// expressions and data statements into SQLite's dialect. Only the subset that this project's
// scripts, its callers and its tests use (see Program.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    enum TK { Ident, QIdent, Var, Str, Num, Op }

    sealed class Tok
    {
        public TK K;
        public string S;
        public Tok(TK k, string s) { K = k; S = s; }
        public bool Is(string word) => K == TK.Ident && string.Equals(S, word, StringComparison.OrdinalIgnoreCase);
        public bool IsOp(string op) => K == TK.Op && S == op;
        public override string ToString() => K == TK.Str ? "'" + S + "'" : K == TK.QIdent ? "[" + S + "]" : S;
    }

    /// <summary>An error that reaches the client as an ERROR token (and so as SqlException).</summary>
    sealed class SqlError : Exception
    {
        public int Number, Class, State;
        public SqlError(string message, int number = 50000, int cls = 16, int state = 1) : base(message)
        { Number = number; Class = cls; State = state; }
    }

    static class Lexer
    {
        public static List<Tok> Lex(string s)
        {
            var r = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    var sb = new StringBuilder(); i++;
                    while (true)
                    {
                        if (i >= n) throw new SqlError("Unclosed quotation mark after the character string '" + sb + "'.", 105, 15);
                        if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                        sb.Append(s[i++]);
                    }
                    r.Add(new Tok(TK.Str, sb.ToString())); continue;
                }
                if (c == '[')
                {
                    int e = s.IndexOf(']', i + 1);
                    if (e < 0) throw new SqlError("Unclosed identifier.", 105, 15);
                    // A doubled ]] inside brackets is not read as an escaped ], as SQL Server
                    // reads it.
                    r.Add(new Tok(TK.QIdent, s.Substring(i + 1, e - i - 1))); i = e + 1; continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int b = i;
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    r.Add(new Tok(TK.Num, s.Substring(b, i - b))); continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '@')
                {
                    int b = i; i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@')) i++;
                    string w = s.Substring(b, i - b);
                    r.Add(new Tok(c == '@' ? TK.Var : TK.Ident, w)); continue;
                }
                if (i + 1 < n)
                {
                    string two = s.Substring(i, 2);
                    // != is not among these pairs, so it lexes as ! followed by =. In SQL Server
                    // it means not equal.
                    if (two == "<>" || two == ">=" || two == "<=")
                    { r.Add(new Tok(TK.Op, two)); i += 2; continue; }
                }
                r.Add(new Tok(TK.Op, c.ToString())); i++;
            }
            return r;
        }

        /// <summary>Splits a script into batches at lines that hold only GO.</summary>
        public static List<string> SplitGo(string script)
        {
            var batches = new List<string>(); var cur = new StringBuilder();
            foreach (var line in script.Replace("\r\n", "\n").Split('\n'))
            {
                if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase))
                { if (cur.ToString().Trim().Length > 0) batches.Add(cur.ToString()); cur.Clear(); }
                else cur.Append(line).Append('\n');
            }
            if (cur.ToString().Trim().Length > 0) batches.Add(cur.ToString());
            return batches;
        }
    }

    enum Kind { Int, Bit, Text }

    /// <summary>A T-SQL type as declared: its name and length.</summary>
    sealed class SqlType
    {
        public string Name;   // lower case T-SQL name
        public int Len;       // characters for text types; -1 for none
        public Kind Kind;

        public SqlType(string name, int len)
        {
            Name = name.ToLowerInvariant(); Len = len;
            switch (Name)
            {
                case "tinyint": case "smallint": case "int": case "bigint": Kind = Kind.Int; break;
                case "bit": Kind = Kind.Bit; break;
                case "nvarchar": case "nchar": case "datetime": Kind = Kind.Text; break;
                // Types outside this list, such as varchar, char, decimal or float, give error
                // 2715 here although SQL Server has them.
                default: throw new SqlError("Column, parameter, or variable: cannot find data type " + name + ".", 2715);
            }
            // tblConsole's LogTime: kept as the text GETDATE gives; nothing reads it back
            if (Name == "datetime") { Name = "nvarchar"; Len = 23; }
        }

        public static readonly SqlType Int = new SqlType("int", -1), BigInt = new SqlType("bigint", -1),
            NVarChar = new SqlType("nvarchar", -1), Bit = new SqlType("bit", -1);

        public bool FixedChar => Name == "nchar";
        public int IntSize => Name == "tinyint" ? 1 : Name == "smallint" ? 2 : Name == "bigint" ? 8 : 4;

        /// <summary>The declared type stored in SQLite: keeps the name and length, gives the right affinity.</summary>
        public string Decl => Name.ToUpperInvariant() + (Kind == Kind.Text ? "_" + Len : "");

        public static SqlType FromDecl(string decl)
        {
            if (string.IsNullOrEmpty(decl)) return null;
            string d = decl.ToLowerInvariant();
            int us = d.IndexOf('_');
            string name = us < 0 ? d : d.Substring(0, us);
            int len = -1;
            if (us >= 0 && !int.TryParse(d.Substring(us + 1), out len)) len = -1;
            switch (name)
            {
                case "tinyint": case "smallint": case "int": case "bigint": case "bit": case "nvarchar": case "nchar":
                    return new SqlType(name, len);
                default: return null; // SQLite's own names (INTEGER, REAL, TEXT, BLOB): no declared type
            }
        }
    }

    // ---------------------------------------------------------------- statements

    abstract class Stmt { }
    sealed class Block : Stmt { public List<Stmt> Body = new List<Stmt>(); }
    sealed class IfStmt : Stmt { public List<Tok> Cond; public Stmt Then, Else; }
    sealed class DeclareStmt : Stmt { public List<(string Name, SqlType Type)> Vars = new List<(string, SqlType)>(); }
    sealed class SetVarStmt : Stmt { public string Var; public List<Tok> Expr; }
    sealed class AssignSelectStmt : Stmt { public List<string> Vars = new List<string>(); public List<List<Tok>> Exprs = new List<List<Tok>>(); public List<Tok> Rest; }
    /// <summary>SELECT returning rows, INSERT, UPDATE, DELETE: run in SQLite after translation.</summary>
    sealed class DataStmt : Stmt { public string Verb; public string Table; public List<Tok> Head = new List<Tok>(); public List<Tok> Toks; }
    sealed class ReturnStmt : Stmt { public List<Tok> Expr; }
    sealed class NoCountStmt : Stmt { public bool On; }
    sealed class UseStmt : Stmt { public string Db; }
    sealed class CreateTableStmt : Stmt { public List<Tok> Toks; }

    sealed class ProcParam { public string Name; public SqlType Type; }
    sealed class Proc { public string Name; public List<ProcParam> Params = new List<ProcParam>(); public Block Body; }

    sealed class Parser
    {
        readonly List<Tok> t; int p;
        public Parser(List<Tok> toks) { t = toks; }

        static readonly HashSet<string> StmtWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "DECLARE", "IF", "ELSE", "BEGIN", "END", "RETURN", "CREATE", "USE" };

        bool AtEnd => p >= t.Count;
        Tok Peek(int k = 0) => p + k < t.Count ? t[p + k] : null;
        bool PeekIs(string w, int k = 0) => Peek(k) != null && Peek(k).Is(w);
        Tok Next() { if (AtEnd) throw new SqlError("Incorrect syntax near the end of the batch.", 102, 15); return t[p++]; }
        void Expect(string w)
        {
            var x = Next();
            if (!(x.Is(w) || x.IsOp(w))) throw new SqlError("Incorrect syntax near '" + x + "'; expected " + w + ".", 102, 15);
        }
        static string Ctx(List<Tok> toks, int at) => string.Join(" ", toks.Skip(Math.Max(0, at)).Take(8));

        public static Block ParseBatch(List<Tok> toks)
        {
            var ps = new Parser(toks); var b = new Block();
            while (!ps.AtEnd) { var s = ps.Statement(); if (s != null) b.Body.Add(s); }
            return b;
        }

        /// <summary>Tokens from here up to the next statement at paren depth 0.</summary>
        List<Tok> Scan()
        {
            var r = new List<Tok>(); int depth = 0;
            while (!AtEnd)
            {
                var x = t[p];
                if (depth == 0 && (x.IsOp(";") || (x.K == TK.Ident && StmtWords.Contains(x.S)))) break;
                if (x.IsOp("(")) depth++;
                else if (x.IsOp(")")) depth--;
                r.Add(x); p++;
            }
            return r;
        }

        List<Tok> QualifiedName(out string last)
        {
            var r = new List<Tok> { Next() };
            while (Peek() != null && Peek().IsOp(".")) { r.Add(Next()); r.Add(Next()); }
            last = r[r.Count - 1].S;
            return r;
        }

        public Stmt Statement()
        {
            var x = Next();
            if (x.IsOp(";")) return null;
            if (x.K != TK.Ident) throw new SqlError("Incorrect syntax near '" + x + "'.", 102, 15);
            switch (x.S.ToUpperInvariant())
            {
                case "BEGIN":
                    var b = new Block();
                    while (!PeekIs("END")) { if (AtEnd) throw new SqlError("Incorrect syntax: BEGIN without END.", 102, 15); var s = Statement(); if (s != null) b.Body.Add(s); }
                    p++;
                    return b;
                case "IF":
                    {
                        var st = new IfStmt { Cond = Scan() };
                        if (st.Cond.Count == 0) throw new SqlError("Incorrect syntax near 'IF'.", 102, 15);
                        st.Then = Statement();
                        while (Peek() != null && Peek().IsOp(";")) p++;
                        if (PeekIs("ELSE")) { p++; st.Else = Statement(); }
                        return st;
                    }
                case "DECLARE":
                    {
                        var d = new DeclareStmt();
                        do
                        {
                            var v = Next();
                            if (v.K != TK.Var) throw new SqlError("Incorrect syntax near '" + v + "' in DECLARE.", 102, 15);
                            d.Vars.Add((v.S.ToLowerInvariant(), ParseType()));
                        } while (Peek() != null && Peek().IsOp(",") && p++ >= 0);
                        return d;
                    }
                case "SET":
                    {
                        var v = Next();
                        if (v.K == TK.Var)
                        {
                            Expect("=");
                            return new SetVarStmt { Var = v.S.ToLowerInvariant(), Expr = Scan() };
                        }
                        if (!v.Is("NOCOUNT")) throw new SqlError("SET " + v + " is not carried by the SQL Server stand-in.", 102, 15);
                        var rest = Scan();
                        return new NoCountStmt { On = rest.Count > 0 && rest[0].Is("ON") };
                    }
                case "SELECT":
                    {
                        if (Peek() != null && Peek().K == TK.Var && Peek(1) != null && Peek(1).IsOp("=") && !Peek().S.StartsWith("@@"))
                            return AssignSelect();
                        return new DataStmt { Verb = "SELECT", Toks = Scan() };
                    }
                case "INSERT":
                    {
                        if (PeekIs("INTO")) p++;
                        var st = new DataStmt { Verb = "INSERT" };
                        st.Head = QualifiedName(out st.Table);
                        var rest = new List<Tok>();
                        if (Peek() != null && Peek().IsOp("("))
                        {
                            int depth = 0;
                            do { var y = Next(); if (y.IsOp("(")) depth++; else if (y.IsOp(")")) depth--; rest.Add(y); } while (depth > 0);
                        }
                        // INSERT must go on to VALUES here, so INSERT ... SELECT, INSERT ... EXEC
                        // and DEFAULT VALUES are rejected, unlike SQL Server.
                        if (!PeekIs("VALUES")) throw new SqlError("Incorrect syntax near '" + Peek() + "' in INSERT.", 102, 15);
                        rest.AddRange(Scan());
                        st.Toks = rest;
                        return st;
                    }
                case "UPDATE":
                    {
                        var st = new DataStmt { Verb = "UPDATE" };
                        st.Head = QualifiedName(out st.Table);
                        Expect("SET");
                        st.Toks = Scan();
                        return st;
                    }
                case "DELETE":
                    {
                        if (PeekIs("FROM")) p++;
                        var st = new DataStmt { Verb = "DELETE" };
                        st.Head = QualifiedName(out st.Table);
                        st.Toks = Scan();
                        return st;
                    }
                case "RETURN":
                    {
                        var e = Scan();
                        return new ReturnStmt { Expr = e.Count == 0 ? null : e };
                    }
                case "USE": { var d = Next(); Scan(); return new UseStmt { Db = d.S }; }
                case "CREATE":
                    {
                        if (PeekIs("TABLE")) { p++; var tk = Scan(); return new CreateTableStmt { Toks = tk }; }
                        throw new SqlError("CREATE " + Peek() + " is not carried by this stand-in here (CREATE PROCEDURE must start its own batch).", 102, 15);
                    }
                default:
                    // Other statements, such as EXEC, WHILE, PRINT or BEGIN TRY, stop with error
                    // 102 here, while SQL Server runs them.
                    throw new SqlError("Statement not carried by the SQL Server stand-in: " + Ctx(t, p - 1), 102, 15);
            }
        }

        Stmt AssignSelect()
        {
            var st = new AssignSelectStmt();
            while (true)
            {
                var v = Next(); Expect("=");
                var e = new List<Tok>(); int depth = 0;
                while (!AtEnd)
                {
                    var x = t[p];
                    if (depth == 0 && (x.IsOp(",") || x.IsOp(";") || x.Is("FROM") || (x.K == TK.Ident && StmtWords.Contains(x.S)))) break;
                    if (x.IsOp("(")) depth++; else if (x.IsOp(")")) depth--;
                    e.Add(x); p++;
                }
                st.Vars.Add(v.S.ToLowerInvariant()); st.Exprs.Add(e);
                if (Peek() != null && Peek().IsOp(",")) { p++; continue; }
                break;
            }
            st.Rest = PeekIs("FROM") ? Scan() : new List<Tok>();
            return st;
        }

        public SqlType ParseType()
        {
            var n = Next();
            if (n.K != TK.Ident && n.K != TK.QIdent) throw new SqlError("Incorrect syntax near '" + n + "': expected a type.", 102, 15);
            int len = -2;
            if (Peek() != null && Peek().IsOp("("))
            {
                p++;
                // nvarchar(max) fails here: int.Parse receives the word max and throws
                // FormatException, where SQL Server accepts it.
                len = int.Parse(Next().S, CultureInfo.InvariantCulture);
                Expect(")");
            }
            var ty = new SqlType(n.S, len);
            if (ty.Len == -2) ty.Len = ty.Kind == Kind.Text ? 1 : -1;
            return ty;
        }

        /// <summary>CREATE PROC[EDURE] [dbo].[name][;N] params AS body, one batch.</summary>
        public static Proc ParseProc(List<Tok> toks)
        {
            var ps = new Parser(toks);
            ps.Expect("CREATE");
            var w = ps.Next();
            if (!w.Is("PROC") && !w.Is("PROCEDURE")) throw new SqlError("Expected CREATE PROCEDURE.", 102, 15);
            ps.QualifiedName(out string name);
            int group = 1;
            if (ps.Peek() != null && ps.Peek().IsOp(";")) { ps.p++; group = int.Parse(ps.Next().S, CultureInfo.InvariantCulture); }
            var proc = new Proc { Name = NormalizeProcName(name + ";" + group) };
            proc.Params = ps.ParamList();
            ps.Expect("AS");
            proc.Body = new Block();
            while (!ps.AtEnd) { var s = ps.Statement(); if (s != null) proc.Body.Body.Add(s); }
            return proc;
        }

        /// <summary>@p type [OUTPUT], ...</summary>
        public List<ProcParam> ParamList()
        {
            var r = new List<ProcParam>();
            while (Peek() != null && Peek().K == TK.Var)
            {
                r.Add(new ProcParam { Name = Next().S.ToLowerInvariant(), Type = ParseType() });
                // OUTPUT is consumed and leaves no mark on the parameter. A default value such as
                // @p int = 0 is not parsed, so that procedure fails at Expect("AS"). SQL Server
                // allows both.
                if (PeekIs("OUTPUT")) p++;
                if (Peek() != null && Peek().IsOp(",")) p++; else break;
            }
            return r;
        }

        public static List<ProcParam> ParseParamDecl(string text)
        {
            var ps = new Parser(Lexer.Lex(text ?? ""));
            var r = ps.ParamList();
            if (!ps.AtEnd) throw new SqlError("Incorrect syntax in the parameter declarations of sp_executesql.", 102, 15);
            return r;
        }

        /// <summary>"[dbo].[sp_x];1" and "sp_x" → "sp_x;1" (lower case).</summary>
        public static string NormalizeProcName(string name)
        {
            string n = name.Replace("[", "").Replace("]", "").Trim();
            int semi = n.IndexOf(';');
            string group = semi < 0 ? "1" : n.Substring(semi + 1).Trim();
            if (semi >= 0) n = n.Substring(0, semi);
            int dot = n.LastIndexOf('.');
            if (dot >= 0) n = n.Substring(dot + 1);
            return n.Trim().ToLowerInvariant() + ";" + group;
        }
    }

    // ---------------------------------------------------------------- translation to SQLite

    static class Translator
    {
        public const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

        public static int Match(List<Tok> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].IsOp("(")) depth++;
                else if (t[i].IsOp(")") && --depth == 0) return i;
            }
            throw new SqlError("Incorrect syntax: unbalanced parentheses.", 102, 15);
        }

        /// <summary>Splits t[a..b) at commas of depth 0.</summary>
        public static List<List<Tok>> SplitCommas(List<Tok> t, int a, int b)
        {
            var r = new List<List<Tok>>(); var cur = new List<Tok>(); int depth = 0;
            for (int i = a; i < b; i++)
            {
                if (t[i].IsOp("(")) depth++; else if (t[i].IsOp(")")) depth--;
                if (depth == 0 && t[i].IsOp(",")) { r.Add(cur); cur = new List<Tok>(); continue; }
                cur.Add(t[i]);
            }
            if (cur.Count > 0 || r.Count > 0) r.Add(cur);
            return r;
        }

        /// <summary>T-SQL tokens as SQLite text; the variables used are added to vars.
        /// With ci, string literals and variables carry SQL Server's collation (case-insensitive,
        /// trailing spaces ignored) into comparisons, as columns do.</summary>
        public static string Tr(List<Tok> t, ISet<string> vars, bool ci = true)
        {
            string coll = ci ? " COLLATE SQLCI" : "";
            var sb = new StringBuilder();
            for (int i = 0; i < t.Count; i++)
            {
                var x = t[i];
                Tok nx = i + 1 < t.Count ? t[i + 1] : null;
                bool call = nx != null && nx.IsOp("(");
                sb.Append(' ');
                if ((x.K == TK.Ident || x.K == TK.QIdent) && x.S.Equals("dbo", StringComparison.OrdinalIgnoreCase) && nx != null && nx.IsOp("."))
                { i++; sb.Length--; continue; }
                switch (x.K)
                {
                    case TK.QIdent: sb.Append('"').Append(x.S.Replace("\"", "\"\"")).Append('"'); break;
                    case TK.Str: sb.Append('\'').Append(x.S.Replace("'", "''")).Append('\'').Append(coll); break;
                    // Operators are copied as they are. SQLite's + only adds numbers, so 'a' + 'b'
                    // does not join the strings as it does in SQL Server.
                    case TK.Num: case TK.Op: sb.Append(x.S); break;
                    case TK.Var:
                        {
                            string v = x.S.ToLowerInvariant();
                            if (v == "@@rowcount") { sb.Append("@__rowcount"); vars.Add(v); }
                            else if (v.StartsWith("@@")) throw new SqlError(x.S + " is not carried by the SQL Server stand-in.", 137);
                            else { sb.Append(v).Append(coll); vars.Add(v); }
                            break;
                        }
                    default:
                        {
                            string u = x.S.ToUpperInvariant();
                            // GETDATE becomes local time as 23-character text, for example
                            // 2001-02-03 04:05:06.789, rather than a datetime value.
                            if (call && u == "GETDATE") { i = Match(t, i + 1); sb.Append(Now); }
                            else if (call && u == "ISNULL") sb.Append("IFNULL");
                            else sb.Append(x.S);
                            break;
                        }
                }
            }
            return sb.ToString();
        }
    }
}
