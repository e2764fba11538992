// T-SQL text: the lexer, the declared types, the statement parser and the translation of
// expressions and data statements into SQLite's dialect. Only the subset that this project's
// scripts use (see Program.cs).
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
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = e < 0 ? n : e + 2; continue;
                }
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
                if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    int e = s.IndexOf(close, i + 1);
                    if (e < 0) throw new SqlError("Unclosed identifier.", 105, 15);
                    r.Add(new Tok(TK.QIdent, s.Substring(i + 1, e - i - 1))); i = e + 1; continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int b = i;
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                    { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                    r.Add(new Tok(TK.Num, s.Substring(b, i - b))); continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    int b = i; i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    string w = s.Substring(b, i - b);
                    r.Add(new Tok(c == '@' ? TK.Var : TK.Ident, w)); continue;
                }
                if (i + 1 < n)
                {
                    string two = s.Substring(i, 2);
                    if (two == "<>" || two == "!=" || two == ">=" || two == "<=" || two == "!<" || two == "!>" || two == "||")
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

    enum Kind { Int, Bit, Float, Date, Text }

    /// <summary>A T-SQL type as declared: its name and length.</summary>
    sealed class SqlType
    {
        public string Name;   // lower case T-SQL name
        public int Len;       // characters for text types; -1 for MAX or none
        public Kind Kind;

        public SqlType(string name, int len)
        {
            Name = name.ToLowerInvariant(); Len = len;
            switch (Name)
            {
                case "tinyint": case "smallint": case "int": case "bigint": Kind = Kind.Int; break;
                case "bit": Kind = Kind.Bit; break;
                case "float": case "real": case "decimal": case "numeric": case "money": case "smallmoney": Kind = Kind.Float; break;
                case "datetime": case "smalldatetime": case "date": case "datetime2": Kind = Kind.Date; break;
                case "nvarchar": case "nchar": case "varchar": case "char": case "ntext": case "text":
                case "uniqueidentifier": case "sysname": Kind = Kind.Text; break;
                default: throw new SqlError("Column, parameter, or variable: cannot find data type " + name + ".", 2715);
            }
            if (Name == "sysname") { Name = "nvarchar"; Len = 128; }
            if (Name == "uniqueidentifier") { Name = "nvarchar"; Len = 36; }
            if (Name == "ntext" || Name == "text") { Name = "nvarchar"; Len = -1; }
        }

        public static readonly SqlType Int = new SqlType("int", -1), BigInt = new SqlType("bigint", -1),
            Float = new SqlType("float", -1), NVarChar = new SqlType("nvarchar", -1), DateTime = new SqlType("datetime", -1),
            Bit = new SqlType("bit", -1);

        public bool FixedChar => Name == "nchar" || Name == "char";
        public int IntSize => Name == "tinyint" ? 1 : Name == "smallint" ? 2 : Name == "bigint" ? 8 : 4;

        /// <summary>The declared type stored in SQLite: keeps the name and length, gives the right affinity.</summary>
        public string Decl
        {
            get
            {
                string b = Name == "real" ? "REAL4" : Name.ToUpperInvariant();
                if (Kind == Kind.Text) b += Len > 0 ? "_" + Len : "_MAX";
                return b;
            }
        }

        public static SqlType FromDecl(string decl)
        {
            if (string.IsNullOrEmpty(decl)) return null;
            string d = decl.ToLowerInvariant();
            if (d == "real4") return new SqlType("real", -1);
            int us = d.IndexOf('_');
            string name = us < 0 ? d : d.Substring(0, us);
            int len = -1;
            if (us >= 0 && !int.TryParse(d.Substring(us + 1), out len)) len = -1;
            switch (name)
            {
                case "tinyint": case "smallint": case "int": case "bigint": case "bit": case "float": case "decimal": case "numeric":
                case "money": case "smallmoney": case "datetime": case "smalldatetime": case "date": case "datetime2":
                case "nvarchar": case "nchar": case "varchar": case "char":
                    return new SqlType(name, len);
                default: return null; // SQLite's own names (INTEGER, REAL, TEXT, BLOB): no declared type
            }
        }

        /// <summary>SQLite's type for CAST.</summary>
        public string SqliteCast => Kind == Kind.Int || Kind == Kind.Bit ? "INTEGER" : Kind == Kind.Float ? "REAL" : "TEXT";
        public override string ToString() => Name + (Len > 0 ? "(" + Len + ")" : Len == -1 && Kind == Kind.Text ? "(max)" : "");
    }

    // ---------------------------------------------------------------- statements

    abstract class Stmt { }
    sealed class Block : Stmt { public List<Stmt> Body = new List<Stmt>(); }
    sealed class IfStmt : Stmt { public List<Tok> Cond; public Stmt Then, Else; }
    sealed class DeclareStmt : Stmt { public List<(string Name, SqlType Type, List<Tok> Init)> Vars = new List<(string, SqlType, List<Tok>)>(); }
    sealed class SetVarStmt : Stmt { public string Var; public List<Tok> Expr; }
    sealed class AssignSelectStmt : Stmt { public List<string> Vars = new List<string>(); public List<List<Tok>> Exprs = new List<List<Tok>>(); public List<Tok> Rest; }
    /// <summary>SELECT returning rows, INSERT, UPDATE, DELETE: run in SQLite after translation.</summary>
    sealed class DataStmt : Stmt { public string Verb; public string Table; public List<Tok> Head = new List<Tok>(); public List<Tok> Toks; }
    sealed class ReturnStmt : Stmt { public List<Tok> Expr; }
    sealed class RaiseStmt : Stmt { public List<List<Tok>> Args; }
    sealed class NoCountStmt : Stmt { public bool On; }
    sealed class UseStmt : Stmt { public string Db; }
    sealed class CreateTableStmt : Stmt { public List<Tok> Toks; }
    sealed class NoOpStmt : Stmt { }

    sealed class ProcParam { public string Name; public SqlType Type; public List<Tok> Default; public bool Output; }
    sealed class Proc { public string Name; public List<ProcParam> Params = new List<ProcParam>(); public Block Body; }

    sealed class Parser
    {
        readonly List<Tok> t; int p;
        public Parser(List<Tok> toks) { t = toks; }

        static readonly HashSet<string> StmtWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "DECLARE", "IF", "ELSE", "BEGIN", "END", "RETURN", "RAISERROR",
          "PRINT", "CREATE", "USE", "WHILE", "EXEC", "EXECUTE", "COMMIT", "ROLLBACK", "DROP", "ALTER", "GRANT" };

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
            var r = new List<Tok>(); int depth = 0, cases = 0;
            while (!AtEnd)
            {
                var x = t[p];
                if (depth == 0 && x.IsOp(";")) break;
                if (depth == 0 && cases == 0 && x.K == TK.Ident && StmtWords.Contains(x.S))
                {
                    bool union = x.Is("SELECT") && r.Count > 0 && (r[r.Count - 1].Is("UNION") || r[r.Count - 1].Is("ALL") || r[r.Count - 1].Is("EXCEPT") || r[r.Count - 1].Is("INTERSECT"));
                    if (!union) break;
                }
                if (x.IsOp("(")) depth++;
                else if (x.IsOp(")")) depth--;
                else if (x.Is("CASE")) cases++;
                else if (x.Is("END") && cases > 0) cases--;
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
                    if (PeekIs("TRAN") || PeekIs("TRANSACTION")) { p++; return new NoOpStmt(); }
                    var b = new Block();
                    while (!PeekIs("END")) { if (AtEnd) throw new SqlError("Incorrect syntax: BEGIN without END.", 102, 15); var s = Statement(); if (s != null) b.Body.Add(s); }
                    p++;
                    return b;
                case "COMMIT": case "ROLLBACK":
                    if (PeekIs("TRAN") || PeekIs("TRANSACTION")) p++;
                    return new NoOpStmt();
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
                            if (PeekIs("AS")) p++;
                            var ty = ParseType(false);
                            List<Tok> init = null;
                            if (Peek() != null && Peek().IsOp("=")) { p++; init = ScanItem(); }
                            d.Vars.Add((v.S.ToLowerInvariant(), ty, init));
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
                        var rest = Scan();
                        if (v.Is("NOCOUNT")) return new NoCountStmt { On = rest.Count > 0 && rest[0].Is("ON") };
                        return new NoOpStmt(); // SET ANSI_NULLS, QUOTED_IDENTIFIER, IDENTITY_INSERT ...: nothing to do here
                    }
                case "SELECT":
                    {
                        int at = p;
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
                        if (PeekIs("SELECT")) rest.Add(Next());
                        else if (!PeekIs("VALUES") && !PeekIs("DEFAULT")) throw new SqlError("Incorrect syntax near '" + Peek() + "' in INSERT.", 102, 15);
                        rest.AddRange(Scan());
                        st.Toks = rest;
                        return st;
                    }
                case "UPDATE":
                    {
                        var st = new DataStmt { Verb = "UPDATE" };
                        st.Head = QualifiedName(out st.Table);
                        if (PeekIs("WITH")) { p++; Scan(); } // table hint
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
                case "RAISERROR":
                    {
                        var all = Scan();
                        if (all.Count < 2 || !all[0].IsOp("(")) throw new SqlError("Incorrect syntax near 'RAISERROR'.", 102, 15);
                        int close = Translator.Match(all, 0);
                        return new RaiseStmt { Args = Translator.SplitCommas(all, 1, close) };
                    }
                case "PRINT": Scan(); return new NoOpStmt();
                case "USE": { var d = Next(); Scan(); return new UseStmt { Db = d.S }; }
                case "CREATE":
                    {
                        if (PeekIs("TABLE")) { p++; var tk = Scan(); return new CreateTableStmt { Toks = tk }; }
                        throw new SqlError("CREATE " + Peek() + " is not carried by this stand-in here (CREATE PROCEDURE must start its own batch).", 102, 15);
                    }
                default:
                    throw new SqlError("Statement not carried by the SQL Server stand-in: " + Ctx(t, p - 1), 102, 15);
            }
        }

        Stmt AssignSelect()
        {
            var st = new AssignSelectStmt();
            while (true)
            {
                var v = Next(); Expect("=");
                var e = new List<Tok>(); int depth = 0, cases = 0;
                while (!AtEnd)
                {
                    var x = t[p];
                    if (depth == 0 && cases == 0 && (x.IsOp(",") || x.IsOp(";") || x.Is("FROM") || (x.K == TK.Ident && StmtWords.Contains(x.S)))) break;
                    if (x.IsOp("(")) depth++; else if (x.IsOp(")")) depth--;
                    else if (x.Is("CASE")) cases++; else if (x.Is("END") && cases > 0) cases--;
                    e.Add(x); p++;
                }
                st.Vars.Add(v.S.ToLowerInvariant()); st.Exprs.Add(e);
                if (Peek() != null && Peek().IsOp(",")) { p++; continue; }
                break;
            }
            st.Rest = PeekIs("FROM") ? Scan() : new List<Tok>();
            return st;
        }

        /// <summary>An expression up to a comma at depth 0 or the next statement.</summary>
        List<Tok> ScanItem()
        {
            var e = new List<Tok>(); int depth = 0;
            while (!AtEnd)
            {
                var x = t[p];
                if (depth == 0 && (x.IsOp(",") || x.IsOp(";") || x.IsOp(")") || (x.K == TK.Ident && (StmtWords.Contains(x.S) || x.Is("OUTPUT") || x.Is("OUT") || x.Is("AS") || x.Is("READONLY"))))) break;
                if (x.IsOp("(")) depth++; else if (x.IsOp(")")) depth--;
                e.Add(x); p++;
            }
            return e;
        }

        public SqlType ParseType(bool inCast)
        {
            var n = Next();
            if (n.K != TK.Ident && n.K != TK.QIdent) throw new SqlError("Incorrect syntax near '" + n + "': expected a type.", 102, 15);
            string name = n.S;
            if (name.Equals("dbo", StringComparison.OrdinalIgnoreCase) && Peek() != null && Peek().IsOp(".")) { p++; name = Next().S; }
            int len = -2;
            if (Peek() != null && Peek().IsOp("("))
            {
                p++;
                var a = Next();
                len = a.Is("MAX") ? -1 : int.Parse(a.S, CultureInfo.InvariantCulture);
                if (Peek() != null && Peek().IsOp(",")) { p++; Next(); }
                Expect(")");
            }
            var ty = new SqlType(name, len);
            if (len == -2) ty.Len = ty.Kind == Kind.Text ? (inCast ? 30 : 1) : -1;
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
            proc.Params = ps.ParamList(true);
            if (ps.PeekIs("WITH")) { while (!ps.PeekIs("AS")) ps.Next(); }
            ps.Expect("AS");
            proc.Body = new Block();
            while (!ps.AtEnd) { var s = ps.Statement(); if (s != null) proc.Body.Body.Add(s); }
            return proc;
        }

        /// <summary>@p type [= default] [OUTPUT], ... (optionally in parentheses).</summary>
        public List<ProcParam> ParamList(bool allowParen)
        {
            var r = new List<ProcParam>();
            bool paren = allowParen && Peek() != null && Peek().IsOp("(") && Peek(1) != null && Peek(1).K == TK.Var;
            if (paren) p++;
            while (Peek() != null && Peek().K == TK.Var)
            {
                var pp = new ProcParam { Name = Next().S.ToLowerInvariant() };
                if (PeekIs("AS")) p++;
                pp.Type = ParseType(false);
                if (Peek() != null && Peek().IsOp("=")) { p++; pp.Default = ScanItem(); }
                if (PeekIs("OUTPUT") || PeekIs("OUT")) { p++; pp.Output = true; }
                if (PeekIs("READONLY")) p++;
                r.Add(pp);
                if (Peek() != null && Peek().IsOp(",")) p++; else break;
            }
            if (paren) Expect(")");
            return r;
        }

        public static List<ProcParam> ParseParamDecl(string text)
        {
            var ps = new Parser(Lexer.Lex(text ?? ""));
            var r = ps.ParamList(false);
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

        public static string Tr(List<Tok> t, ISet<string> vars, bool ci = true) => Tr(t, 0, t.Count, vars, ci);

        /// <summary>T-SQL tokens t[a..b) as SQLite text; the variables used are added to vars.
        /// With ci, string literals and variables carry SQL Server's collation (case-insensitive,
        /// trailing spaces ignored) into comparisons, as columns do.</summary>
        public static string Tr(List<Tok> t, int a, int b, ISet<string> vars, bool ci = true)
        {
            string coll = ci ? " COLLATE SQLCI" : "";
            var sb = new StringBuilder();
            for (int i = a; i < b; i++)
            {
                var x = t[i];
                Tok nx = i + 1 < b ? t[i + 1] : null;
                bool call = nx != null && nx.IsOp("(");
                sb.Append(' ');
                if ((x.K == TK.Ident || x.K == TK.QIdent) && x.S.Equals("dbo", StringComparison.OrdinalIgnoreCase) && nx != null && nx.IsOp("."))
                { i++; sb.Length--; continue; }
                switch (x.K)
                {
                    case TK.QIdent: sb.Append('"').Append(x.S.Replace("\"", "\"\"")).Append('"'); break;
                    case TK.Str: sb.Append('\'').Append(x.S.Replace("'", "''")).Append('\'').Append(coll); break;
                    case TK.Num: sb.Append(x.S); break;
                    case TK.Op: sb.Append(x.S == "!<" ? ">=" : x.S == "!>" ? "<=" : x.S); break;
                    case TK.Var:
                        {
                            string v = x.S.ToLowerInvariant();
                            if (v == "@@rowcount") { sb.Append("@__rowcount"); vars.Add(v); }
                            else if (v == "@@identity") { sb.Append("@__identity"); vars.Add(v); }
                            else if (v == "@@error") sb.Append('0');
                            else if (v.StartsWith("@@")) throw new SqlError(x.S + " is not carried by the SQL Server stand-in.", 137);
                            else { sb.Append(v).Append(coll); vars.Add(v); }
                            break;
                        }
                    default:
                        {
                            string u = x.S.ToUpperInvariant();
                            if (call && (u == "GETDATE" || u == "SYSDATETIME" || u == "GETUTCDATE"))
                            {
                                int c = Match(t, i + 1); i = c;
                                sb.Append(u == "GETUTCDATE" ? Now.Replace(",'localtime'", "") : Now);
                            }
                            else if (u == "CURRENT_TIMESTAMP") sb.Append(Now);
                            else if (call && u == "SCOPE_IDENTITY") { i = Match(t, i + 1); sb.Append("@__identity"); vars.Add("@@identity"); }
                            else if (call && u == "ISNULL") sb.Append("IFNULL");
                            else if (call && u == "LEN")
                            {
                                int c = Match(t, i + 1);
                                sb.Append("LENGTH(RTRIM(").Append(Tr(t, i + 2, c, vars, ci)).Append("))"); i = c;
                            }
                            else if (call && (u == "CAST" || u == "CONVERT"))
                            {
                                int c = Match(t, i + 1);
                                List<Tok> expr, type;
                                if (u == "CAST")
                                {
                                    int asAt = -1, depth = 0;
                                    for (int k = i + 2; k < c; k++)
                                    {
                                        if (t[k].IsOp("(")) depth++; else if (t[k].IsOp(")")) depth--;
                                        else if (depth == 0 && t[k].Is("AS")) asAt = k;
                                    }
                                    if (asAt < 0) throw new SqlError("Incorrect syntax near 'CAST'.", 102, 15);
                                    expr = t.GetRange(i + 2, asAt - i - 2); type = t.GetRange(asAt + 1, c - asAt - 1);
                                }
                                else
                                {
                                    var parts = SplitCommas(t, i + 2, c);
                                    type = parts[0]; expr = parts[1];
                                }
                                var ty = new Parser(type).ParseType(true);
                                sb.Append("CAST(").Append(Tr(expr, vars, ci)).Append(" AS ").Append(ty.SqliteCast).Append(')');
                                i = c;
                            }
                            else if (u == "WITH" && call && i + 2 < b && t[i + 2].Is("NOLOCK")) { i = Match(t, i + 1); sb.Length--; }
                            else sb.Append(x.S);
                            break;
                        }
                }
            }
            return sb.ToString();
        }

        /// <summary>For each item of a select list (when it holds no *), the declared type it carries
        /// when it is CAST(... AS type) or a variable, so that the result column keeps it.</summary>
        public static List<(List<Tok> Item, SqlType Hint)> SelectItems(List<Tok> t)
        {
            int start = 0;
            if (start < t.Count && (t[start].Is("DISTINCT") || t[start].Is("ALL"))) start++;
            int end = t.Count, depth = 0;
            for (int i = start; i < t.Count; i++)
            {
                if (t[i].IsOp("(")) depth++; else if (t[i].IsOp(")")) depth--;
                else if (depth == 0 && t[i].Is("FROM")) { end = i; break; }
            }
            var r = new List<(List<Tok>, SqlType)>();
            foreach (var item in SplitCommas(t, start, end))
            {
                if (item.Count == 0) continue;
                if (item[item.Count - 1].IsOp("*")) return null;
                SqlType hint = null;
                try
                {
                    if (item.Count >= 2 && item[0].Is("CAST") && item[1].IsOp("("))
                    {
                        int c = Match(item, 1);
                        int asAt = -1, d = 0;
                        for (int k = 2; k < c; k++)
                        {
                            if (item[k].IsOp("(")) d++; else if (item[k].IsOp(")")) d--;
                            else if (d == 0 && item[k].Is("AS")) asAt = k;
                        }
                        if (asAt > 0 && (c == item.Count - 1 || c == item.Count - 2 || (c == item.Count - 3 && item[c + 1].Is("AS"))))
                            hint = new Parser(item.GetRange(asAt + 1, c - asAt - 1)).ParseType(true);
                    }
                }
                catch (SqlError) { hint = null; }
                r.Add((item, hint));
            }
            return r;
        }
    }
}
