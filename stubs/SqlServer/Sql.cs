// Stands in for Microsoft SQL Server: reads T-SQL (tokens and statements) and writes it out as SQLite SQL.
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServer
{
	/// <summary>
	/// Turns T-SQL text into SQLite SQL in three steps: Lexer splits the text into tokens, Parser
	/// groups them into statements by watching for words that start a new one, nesting BEGIN blocks
	/// and IF/WHILE branches, and Translator rewrites a token range, skipping database and dbo
	/// prefixes and table hints, moving TOP to a LIMIT and mapping functions and @@ variables.
	/// Types come from an ITypeContext and from aliases in Translator.Statement, and they decide
	/// whether a '+' becomes the string operator ||.
	/// </summary>
	public enum TokKind { Word, Ident, Str, Num, Var, Op }

	public class Token
	{
		public TokKind Kind;
		public string Text;

		public Token(TokKind kind, string text)
		{
			Kind = kind;
			Text = text;
		}

		public bool Is(string word)
		{
			return Kind == TokKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
		}

		public bool IsOp(string op)
		{
			return Kind == TokKind.Op && Text == op;
		}

		public bool IsName
		{
			get { return Kind == TokKind.Word || Kind == TokKind.Ident; }
		}

		public string Sql
		{
			get
			{
				switch (Kind)
				{
					case TokKind.Ident: return "\"" + Text.Replace("\"", "\"\"") + "\"";
					case TokKind.Str: return "'" + Text.Replace("'", "''") + "'";
					case TokKind.Num: return Text.StartsWith("0x") ? "X'" + Text.Substring(2) + "'" : Text;
					default: return Text;
				}
			}
		}
	}

	/// <summary>
	/// Splits T-SQL text into tokens; comments are dropped.
	/// </summary>
	public static class Lexer
	{
		public static List<Token> Tokenize(string s)
		{
			List<Token> list = new List<Token>();
			for (int i = 0; i < s.Length; )
			{
				char c = s[i], d = i + 1 < s.Length ? s[i + 1] : ' ';
				int st = i;
				if (char.IsWhiteSpace(c))
					i++;
				else if (c == '-' && d == '-')
					while (i < s.Length && s[i] != '\n') i++;
				else if (c == '/' && d == '*')
				{
					i = s.IndexOf("*/", i + 2);
					i = i < 0 ? s.Length : i + 2;
				}
				else if (c == '\'' || ((c == 'N' || c == 'n') && d == '\''))
				{
					if (c != '\'') i++;
					list.Add(new Token(TokKind.Str, Quoted(s, ref i, '\'')));
				}
				else if (c == '[' || c == '"')
					list.Add(new Token(TokKind.Ident, Quoted(s, ref i, c == '[' ? ']' : '"')));
				else if (c == '0' && (d == 'x' || d == 'X'))
				{
					for (i += 2; i < s.Length && Uri.IsHexDigit(s[i]); i++) ;
					string hex = s.Substring(st + 2, i - st - 2);
					list.Add(new Token(TokKind.Num, "0x" + (hex.Length % 2 == 1 ? "0" : "") + hex));
				}
				else if (char.IsDigit(c) || (c == '.' && char.IsDigit(d)))
				{
					while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
					if (i + 1 < s.Length && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
						for (i += 2; i < s.Length && char.IsDigit(s[i]); i++) ;
					list.Add(new Token(TokKind.Num, s.Substring(st, i - st)));
				}
				else if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
				{
					for (i++; i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '@' || s[i] == '$'); i++) ;
					string w = s.Substring(st, i - st);
					list.Add(c == '@' ? new Token(TokKind.Var, w.ToLowerInvariant()) : new Token(c == '#' ? TokKind.Ident : TokKind.Word, w));
				}
				else
				{
					string two = c.ToString() + d;
					bool pair = two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>" || two == "||";
					list.Add(new Token(TokKind.Op, two == "!<" ? ">=" : two == "!>" ? "<=" : pair ? two : c.ToString()));
					i += pair ? 2 : 1;
				}
			}
			return list;
		}

		private static string Quoted(string s, ref int i, char close)
		{
			StringBuilder sb = new StringBuilder();
			for (i++; i < s.Length; i++)
			{
				if (s[i] != close)
					sb.Append(s[i]);
				else if (i + 1 < s.Length && s[i + 1] == close)
					sb.Append(s[i++]);
				else
				{
					i++;
					return sb.ToString();
				}
			}
			throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
		}
	}

	/// <summary>
	/// One T-SQL statement; blocks and IF/WHILE hold their inner statements.
	/// </summary>
	public class Stmt
	{
		public string Kind;
		public List<Token> Toks = new List<Token>();
		public List<Stmt> Body;
		public Stmt Then, Else;

		public string First
		{
			get { return Toks.Count > 0 && Toks[0].Kind == TokKind.Word ? Toks[0].Text.ToUpperInvariant() : ""; }
		}
	}

	/// <summary>
	/// Splits a batch into statements; T-SQL needs no semicolons, so a statement ends where the next one starts.
	/// </summary>
	public class Parser
	{
		private static readonly HashSet<string> Starts = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
			"SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "ELSE", "WHILE", "BEGIN", "END", "RETURN", "CREATE",
			"DROP", "ALTER", "EXEC", "EXECUTE", "PRINT", "COMMIT", "ROLLBACK", "SAVE", "TRUNCATE", "RAISERROR", "BREAK",
			"CONTINUE", "USE", "GRANT", "DENY", "REVOKE", "OPEN", "CLOSE", "FETCH", "DEALLOCATE", "GOTO" };

		private List<Token> _t;
		private int _p;

		public Parser(List<Token> tokens)
		{
			_t = tokens;
		}

		public static List<Stmt> Parse(string sql)
		{
			return new Parser(Lexer.Tokenize(sql)).ParseAll();
		}

		public List<Stmt> ParseAll()
		{
			List<Stmt> list = new List<Stmt>();
			while (More())
				list.Add(ParseStatement());
			return list;
		}

		/// <summary>Skips semicolons; false at the end of the tokens.</summary>
		private bool More()
		{
			while (_p < _t.Count && _t[_p].IsOp(";")) _p++;
			return _p < _t.Count;
		}

		private bool Next(int ahead, string word)
		{
			return _p + ahead < _t.Count && _t[_p + ahead].Is(word);
		}

		private Stmt ParseStatement()
		{
			if (!More()) throw new SqlError(102, "Incorrect syntax near the end of the batch.");
			Token k = _t[_p++];
			Stmt s = new Stmt();
			if (k.Is("BEGIN") && !Next(0, "TRAN") && !Next(0, "TRANSACTION") && !Next(0, "DISTRIBUTED"))
			{
				// SQL Server runs BEGIN TRY ... END TRY BEGIN CATCH ... END CATCH blocks; this
				// stub rejects both forms with error 102.
				if (Next(0, "TRY") || Next(0, "CATCH")) throw new SqlError(102, "The stand-in does not run BEGIN TRY/CATCH.");
				s.Kind = "block";
				s.Body = new List<Stmt>();
				while (More() && !_t[_p].Is("END"))
					s.Body.Add(ParseStatement());
				if (_p++ >= _t.Count) throw new SqlError(102, "Incorrect syntax: BEGIN without END.");
				return s;
			}
			if (k.Is("IF") || k.Is("WHILE"))
			{
				s.Kind = k.Is("IF") ? "if" : "while";
				s.Toks = ReadUntilStatement("IF");
				s.Then = ParseStatement();
				if (s.Kind == "if" && More() && _t[_p].Is("ELSE"))
				{
					_p++;
					s.Else = ParseStatement();
				}
				return s;
			}
			if ((k.Is("CREATE") || k.Is("ALTER")) && (Next(0, "PROC") || Next(0, "PROCEDURE") || Next(0, "FUNCTION") || Next(0, "TRIGGER")))
			{
				// a procedure is the rest of the batch
				s.Kind = "createproc";
				// SQL Server refuses CREATE PROCEDURE unless it starts the batch; here statements
				// before it are parsed as their own statements, and the procedure still takes
				// every token to the end of the batch.
				s.Toks = _t.GetRange(_p - 1, _t.Count - _p + 1);
				_p = _t.Count;
				return s;
			}
			s.Kind = "sql";
			s.Toks.Add(k);
			s.Toks.AddRange(ReadUntilStatement(k.Text.ToUpperInvariant()));
			return s;
		}

		/// <summary>Reads tokens up to the start of the next statement (at paren depth 0, outside CASE).</summary>
		private List<Token> ReadUntilStatement(string kind)
		{
			List<Token> list = new List<Token>();
			int depth = 0, cases = 0;
			bool seenSelect = false, seenSet = false;
			for (; _p < _t.Count; _p++)
			{
				Token k = _t[_p];
				Token prev = list.Count > 0 ? list[list.Count - 1] : new Token(TokKind.Op, "");
				if (depth == 0 && cases == 0 && k.IsOp(";")) break;
				if (depth == 0 && cases == 0 && k.Kind == TokKind.Word && Starts.Contains(k.Text))
				{
					// words that start a statement but here go on with this one
					bool go = kind != "IF" && (
						(k.Is("SELECT") && !seenSelect && (kind == "INSERT" || kind == "CREATE" || kind == "WITH")) ||
						(k.Is("SELECT") && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT"))) ||
						(k.Is("SET") && kind == "UPDATE" && !seenSet) ||
						((k.Is("EXEC") || k.Is("EXECUTE")) && kind == "INSERT" && !seenSelect) ||
						((k.Is("DELETE") || k.Is("UPDATE") || k.Is("SET")) && (prev.Is("ON") || prev.Is("DELETE") || prev.Is("UPDATE"))) ||
						(k.Is("IF") && (prev.Is("TABLE") || prev.Is("PROCEDURE") || prev.Is("PROC") || prev.Is("VIEW") || prev.Is("INDEX"))));
					if (!go) break;
					seenSelect |= k.Is("SELECT");
					seenSet |= k.Is("SET");
				}
				if (k.IsOp("(")) depth++;
				else if (k.IsOp(")")) depth--;
				else if (k.Is("CASE")) cases++;
				else if (k.Is("END") && cases > 0) cases--;
				else if (k.Is("VALUES")) seenSelect = true;
				list.Add(k);
			}
			return list;
		}
	}

	/// <summary>
	/// What the translator needs to know: variable types and column types.
	/// </summary>
	public interface ITypeContext
	{
		string VariableType(string name);
		string ColumnType(string name);
	}

	/// <summary>
	/// Writes T-SQL tokens out as SQLite SQL.
	/// </summary>
	public class Translator
	{
		public const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
		private static readonly HashSet<string> Hints = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
			"NOLOCK", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "TABLOCK", "TABLOCKX", "XLOCK", "PAGLOCK", "READUNCOMMITTED", "READCOMMITTED", "INDEX", "NOEXPAND", "SERIALIZABLE" };
		private static readonly Dictionary<string, string> Returns = new Dictionary<string, string>();

		static Translator()
		{
			// what functions return; "" is the type of the first argument whose type is seen
			string[] list = new string[] {
				"int", "COUNT LEN CHARINDEX PATINDEX DATEDIFF DATEPART YEAR MONTH DAY ISDATE ISNUMERIC OBJECT_ID DATALENGTH SCOPE_IDENTITY IDENT_CURRENT ASCII UNICODE SIGN OBJECTPROPERTY",
				"nvarchar", "LTRIM RTRIM UPPER LOWER SUBSTRING REPLACE LEFT RIGHT REPLICATE SPACE STR CHAR NCHAR STUFF REVERSE DATENAME QUOTENAME DB_NAME USER_NAME OBJECT_NAME",
				"datetime", "GETDATE GETUTCDATE SYSDATETIME DATEADD", "bigint", "COUNT_BIG", "uniqueidentifier", "NEWID",
				"", "AVG SUM MAX MIN ABS ROUND ISNULL COALESCE NULLIF FLOOR CEILING" };
			for (int i = 0; i < list.Length; i += 2)
				foreach (string f in list[i + 1].Split(' '))
					Returns[f] = list[i];
		}

		private ITypeContext _ctx;
		public HashSet<string> Variables = new HashSet<string>();

		public Translator(ITypeContext ctx)
		{
			_ctx = ctx;
		}

		public string Translate(List<Token> t)
		{
			return Translate(t, 0, t.Count);
		}

		public string Translate(List<Token> t, int s, int e)
		{
			StringBuilder sb = new StringBuilder();
			List<KeyValuePair<int, string>> limits = new List<KeyValuePair<int, string>>();
			int depth = 0;
			for (int i = s; i < e; i++)
			{
				Token k = t[i];
				Token next = i + 1 < e ? t[i + 1] : new Token(TokKind.Op, "");
				string f;
				if (k.IsName && next.IsOp(".") && i + 2 < e)
				{
					// database.dbo.table, database..table, dbo.table, sys.objects, INFORMATION_SCHEMA.TABLES
					string n = k.Text.ToLowerInvariant();
					if (t[i + 2].IsOp(".") || (n != "dbo" && i + 4 < e && t[i + 2].IsName && t[i + 3].IsOp(".") && t[i + 4].IsName))
					{
						i += t[i + 2].IsOp(".") ? 2 : 1;
						continue;
					}
					if (n == "dbo")
					{
						i++;
						continue;
					}
					if (n == "sys" || n == "information_schema")
					{
						sb.Append(n).Append('_').Append(t[i + 2].Text.ToLowerInvariant()).Append(' ');
						i += 2;
						continue;
					}
				}
				if (k.Is("SELECT"))
				{
					// TOP n becomes LIMIT n at the end of this SELECT (at the closing parenthesis or the end)
					int j = i + 1;
					sb.Append("SELECT ");
					if (j < e && (t[j].Is("DISTINCT") || t[j].Is("ALL"))) sb.Append(t[j++].Text).Append(' ');
					if (j < e && t[j].Is("TOP"))
					{
						int end = t[j + 1].IsOp("(") ? Close(t, j + 1, e) + 1 : j + 2;
						string limit = Translate(t, j + 1, end);
						bool percent = end < e && t[end].Is("PERCENT");
						j = percent ? end + 1 : end;
						if (j + 1 < e && t[j].Is("WITH") && t[j + 1].Is("TIES")) j += 2;
						// TOP n PERCENT adds no LIMIT, so every row comes back, and WITH TIES is
						// skipped, so tied rows past n are cut; SQL Server returns that share of
						// the rows and keeps the ties.
						if (!percent) limits.Add(new KeyValuePair<int, string>(depth, limit));
					}
					i = j - 1;
					continue;
				}
				if (k.IsOp("(")) depth++;
				if (k.IsOp(")")) Flush(sb, limits, depth--);
				if ((k.Is("OPTION") && next.IsOp("(")) || (k.Is("WITH") && next.IsOp("(") && i + 2 < e && Hints.Contains(t[i + 2].Text)))
					i = Close(t, i + 1, e);
				else if ((k.Is("MERGE") || k.Is("HASH") || k.Is("LOOP") || k.Is("REMOTE")) && next.Is("JOIN"))
					continue;
				else if (k.Is("CURRENT_TIMESTAMP"))
					sb.Append(Now).Append(' ');
				else if (k.Kind == TokKind.Word && next.IsOp("(") && (f = Function(k.Text.ToUpperInvariant(), t, i + 1, Close(t, i + 1, e))) != null)
				{
					sb.Append(f).Append(' ');
					i = Close(t, i + 1, e);
				}
				else if (k.Kind == TokKind.Var)
					sb.Append(Variable(k.Text)).Append(' ');
				else if (k.IsOp("+") && i > s && (IsChar(Operand(t, s, i, true)) || IsChar(Operand(t, i + 1, e, false))))
					sb.Append("|| ");
				else
					sb.Append(k.Sql).Append(' ');
			}
			Flush(sb, limits, 0);
			return sb.ToString();
		}

		private string Variable(string name)
		{
			// @@ERROR is always 0 and @@FETCH_STATUS always -1 here, while SQL Server gives the
			// last statement's error number and 0 after a fetch that got a row; @@VERSION is a
			// fixed string.
			switch (name)
			{
				case "@@identity": return "last_insert_rowid()";
				case "@@error": return "0";
				case "@@fetch_status": return "-1";
				case "@@version": return "'Microsoft SQL Server stand-in'";
				case "@@rowcount": name = "@__rowcount"; break;
				case "@@trancount": name = "@__trancount"; break;
				case "@@spid": name = "@__spid"; break;
			}
			Variables.Add(name);
			return name;
		}

		private static void Flush(StringBuilder sb, List<KeyValuePair<int, string>> limits, int depth)
		{
			for (int n = limits.Count - 1; n >= 0; n--)
			{
				if (limits[n].Key < depth) continue;
				sb.Append(" LIMIT ").Append(limits[n].Value).Append(' ');
				limits.RemoveAt(n);
			}
		}

		/// <summary>The index of the parenthesis that closes the one at open.</summary>
		public static int Close(List<Token> t, int open, int e)
		{
			int depth = 0;
			for (int i = open; i < e; i++)
			{
				if (t[i].IsOp("(")) depth++;
				else if (t[i].IsOp(")") && --depth == 0) return i;
			}
			throw new SqlError(102, "Incorrect syntax: missing ')'.");
		}

		/// <summary>Splits s..e at commas of depth 0 into [start, end) ranges.</summary>
		public static List<int[]> Split(List<Token> t, int s, int e, string sep)
		{
			List<int[]> list = new List<int[]>();
			int depth = 0, cases = 0, st = s;
			for (int i = s; i < e; i++)
			{
				if (t[i].IsOp("(")) depth++;
				else if (t[i].IsOp(")")) depth--;
				else if (t[i].Is("CASE")) cases++;
				else if (t[i].Is("END") && cases > 0) cases--;
				else if (depth == 0 && cases == 0 && (sep == "," ? t[i].IsOp(",") : t[i].Is(sep)))
				{
					list.Add(new int[] { st, i });
					st = i + 1;
				}
			}
			if (e > st || list.Count > 0)
				list.Add(new int[] { st, e });
			return list;
		}

		public static string TypeName(List<Token> t, int s, int e)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = s; i < e; i++)
				sb.Append(t[i].Text);
			return sb.ToString().ToLowerInvariant();
		}

		private string Function(string name, List<Token> t, int open, int close)
		{
			List<int[]> args = Split(t, open + 1, close, ",");
			switch (name)
			{
				case "ISNULL": return "ifnull(" + Args(t, args, 0) + ")";
				case "SUBSTRING": return "substr(" + Args(t, args, 0) + ")";
				case "DATALENGTH": return "length(" + Args(t, args, 0) + ")";
				case "LEFT": return "tsql_left(" + Args(t, args, 0) + ")";
				case "RIGHT": return "tsql_right(" + Args(t, args, 0) + ")";
				// GETUTCDATE gives local time here, the same as GETDATE, while SQL Server gives
				// UTC.
				case "GETDATE": case "GETUTCDATE": case "SYSDATETIME": return Now;
				// IDENT_CURRENT ignores its table name and, like SCOPE_IDENTITY, gives the SQLite
				// connection's last inserted rowid; in SQL Server it gives that table's last
				// identity value from any session.
				case "SCOPE_IDENTITY": case "IDENT_CURRENT": return "last_insert_rowid()";
				case "NEWID": return "tsql_newid()";
				case "CAST":
					List<int[]> parts = Split(t, open + 1, close, "AS");
					int[] last = parts[parts.Count - 1];
					return "tsql_convert('" + TypeName(t, last[0], last[1]) + "', " + Translate(t, open + 1, last[0] - 1) + ")";
				case "CONVERT":
					return "tsql_convert('" + TypeName(t, args[0][0], args[0][1]) + "', " + Args(t, args, 1) + ")";
				case "DATEADD": case "DATEDIFF": case "DATEPART": case "DATENAME":
					return name.ToLowerInvariant() + "('" + t[args[0][0]].Text.ToLowerInvariant() + "', " + Args(t, args, 1) + ")";
				case "OBJECT_ID":
					return "(SELECT id FROM sysobjects WHERE name = tsql_objname(" + Translate(t, args[0][0], args[0][1]) + "))";
				case "OBJECTPROPERTY":
					return "tsql_objectproperty((SELECT xtype FROM sysobjects WHERE id = (" + Translate(t, args[0][0], args[0][1]) + ")), " + Args(t, args, 1) + ")";
			}
			return null;
		}

		private string Args(List<Token> t, List<int[]> args, int from)
		{
			StringBuilder sb = new StringBuilder();
			for (int n = from; n < args.Count; n++)
				sb.Append(n > from ? ", " : "").Append(Translate(t, args[n][0], args[n][1]));
			return sb.ToString();
		}

		/// <summary>The type of the operand left of a '+' (ending at e) or right of it (starting at s).</summary>
		private string Operand(List<Token> t, int s, int e, bool left)
		{
			if (left)
			{
				int st = e - 1;
				for (int depth = 0; t[e - 1].IsOp(")") && st > s; st--)
				{
					if (t[st].IsOp(")")) depth++;
					else if (t[st].IsOp("(") && --depth == 0) break;
				}
				if (t[e - 1].IsOp(")") && st > s && t[st - 1].Kind == TokKind.Word) st--;
				else if (!t[e - 1].IsOp(")") && st - 2 >= s && t[st - 1].IsOp(".")) st -= 2;
				return InferType(t, st, e);
			}
			int en = s + 1;
			if (s >= e) return null;
			if (t[s].IsOp("(")) en = Close(t, s, e) + 1;
			else if (t[s].Kind == TokKind.Word && en < e && t[en].IsOp("(")) en = Close(t, en, e) + 1;
			else if (t[s].IsName && s + 2 < e && t[s + 1].IsOp(".")) en = s + 3;
			return InferType(t, s, en);
		}

		public static bool IsChar(string type)
		{
			type = (type ?? "").ToLowerInvariant();
			return type.Contains("char") || type.Contains("text") || type == "sysname";
		}

		/// <summary>The T-SQL type of the expression s..e as far as it can be seen, or null.</summary>
		public string InferType(List<Token> t, int s, int e)
		{
			if (s >= e) return null;
			for (; t[s].IsOp("(") && Close(t, s, e) == e - 1; s++, e--)
			{
				if (!t[s + 1].Is("SELECT")) continue;
				List<int[]> items = SelectItems(t, s + 1, e - 1);
				return items.Count > 0 ? InferType(t, items[0][0], items[0][1]) : null;
			}
			Token k = t[s];
			if (e - s == 1)
			{
				// Every string literal is varchar here, N'...' included, and a number with an
				// exponent but no point, such as 1e5, is int, where SQL Server types N'...' as
				// nvarchar and 1e5 as float.
				if (k.Kind == TokKind.Str) return "varchar";
				if (k.Kind == TokKind.Num) return k.Text.Contains(".") ? "decimal" : k.Text.StartsWith("0x") ? "varbinary" : "int";
				if (k.Kind == TokKind.Var) return k.Text.StartsWith("@@") ? "int" : _ctx.VariableType(k.Text);
				return k.IsName && !k.Is("NULL") ? ColumnType(k.Text) : null;
			}
			if (k.IsOp("-") || k.IsOp("~")) return InferType(t, s + 1, e);
			if (e - s == 3 && k.IsName && t[s + 1].IsOp(".")) return ColumnType(t[s + 2].Text);
			if (k.Is("CASE"))
			{
				// the type of the first THEN or ELSE value whose type is seen
				int depth = 0, st = -1;
				for (int i = s + 1; i < e; i++)
				{
					bool top = depth == 0;
					if (t[i].IsOp("(") || t[i].Is("CASE")) depth++;
					else if (t[i].IsOp(")") || t[i].Is("END")) depth--;
					if (!top) continue;
					if (st >= 0 && (t[i].Is("WHEN") || t[i].Is("ELSE") || t[i].Is("END")) && InferType(t, st, i) != null) return InferType(t, st, i);
					st = t[i].Is("THEN") || t[i].Is("ELSE") ? i + 1 : t[i].Is("WHEN") ? -1 : st;
				}
				return null;
			}
			// an operator expression has the type of its first operand (of the second for '+' when the first is not seen)
			int end = s + 1;
			if (k.Kind == TokKind.Word && t[s + 1].IsOp("(")) end = Close(t, s + 1, e) + 1;
			else if (k.IsOp("(")) end = Close(t, s, e) + 1;
			else if (k.IsName && s + 2 < e && t[s + 1].IsOp(".")) end = s + 3;
			if (end < e) return InferType(t, s, end) ?? (t[end].IsOp("+") ? InferType(t, end + 1, e) : null);
			if (k.Kind != TokKind.Word) return null;
			string fn = k.Text.ToUpperInvariant(), type;
			if (fn == "CAST")
			{
				List<int[]> parts = Split(t, s + 2, e - 1, "AS");
				return TypeName(t, parts[parts.Count - 1][0], e - 1);
			}
			List<int[]> args = Split(t, s + 2, e - 1, ",");
			if (fn == "CONVERT") return TypeName(t, args[0][0], args[0][1]);
			if (!Returns.TryGetValue(fn, out type) || type != "") return type;
			foreach (int[] a in args)
				if ((type = InferType(t, t[a[0]].Is("DISTINCT") ? a[0] + 1 : a[0], a[1])) != null) return type;
			return null;
		}

		/// <summary>The statement whose aliases InferType may look up.</summary>
		public List<Token> Statement;
		private int _aliasDepth;

		/// <summary>A column of a table, or else an alias given in the statement (as a derived table's column).</summary>
		private string ColumnType(string name)
		{
			string type = _ctx.ColumnType(name);
			if (type != null || Statement == null || _aliasDepth > 4)
				return type;
			List<Token> t = Statement;
			for (int i = 1; i + 1 < t.Count; i++)
			{
				if (!t[i].Is("AS") || !t[i + 1].IsName || !string.Equals(t[i + 1].Text, name, StringComparison.OrdinalIgnoreCase))
					continue;
				int depth = 0, st = i - 1;
				for (; st >= 0; st--)
				{
					if (t[st].IsOp(")")) depth++;
					else if (t[st].IsOp("(") && --depth < 0) break;
					else if (depth == 0 && (t[st].IsOp(",") || t[st].Is("SELECT") || t[st].Is("DISTINCT"))) break;
				}
				if (st + 2 < i && t[st + 1].Is("TOP"))
					st += t[st + 2].IsOp("(") ? Close(t, st + 2, i) - st : 2;
				_aliasDepth++;
				type = InferType(t, st + 1, i);
				_aliasDepth--;
				if (type != null) return type;
			}
			return null;
		}

		/// <summary>The items of the select list of the SELECT at s (alias included).</summary>
		public static List<int[]> SelectItems(List<Token> t, int s, int e)
		{
			int i = s + 1;
			if (i < e && (t[i].Is("DISTINCT") || t[i].Is("ALL"))) i++;
			if (i < e && t[i].Is("TOP"))
			{
				i = t[i + 1].IsOp("(") ? Close(t, i + 1, e) + 1 : i + 2;
				if (i < e && t[i].Is("PERCENT")) i++;
				if (i + 1 < e && t[i].Is("WITH") && t[i + 1].Is("TIES")) i += 2;
			}
			int depth = 0, cases = 0, end = i;
			for (; end < e; end++)
			{
				Token k = t[end];
				if (k.IsOp("(")) depth++;
				else if (k.IsOp(")")) depth--;
				else if (k.Is("CASE")) cases++;
				else if (k.Is("END") && cases > 0) cases--;
				else if (depth == 0 && cases == 0 && k.Kind == TokKind.Word && Array.IndexOf(ListEnds, k.Text.ToUpperInvariant()) >= 0) break;
			}
			return Split(t, i, end, ",");
		}

		private static readonly string[] ListEnds = new string[] { "FROM", "WHERE", "GROUP", "HAVING", "ORDER", "UNION", "EXCEPT", "INTERSECT", "INTO", "OPTION", "FOR" };

		/// <summary>An item of a select list without its alias (x AS a, x a, a = x).</summary>
		public static int[] WithoutAlias(List<Token> t, int[] item)
		{
			List<int[]> parts = Split(t, item[0], item[1], "AS");
			int n = item[1] - item[0];
			if (parts.Count > 1) return new int[] { item[0], parts[parts.Count - 1][0] - 1 };
			if (n > 2 && t[item[0]].IsName && t[item[0] + 1].IsOp("=")) return new int[] { item[0] + 2, item[1] };
			Token last = t[item[1] - 1], before = n > 1 ? t[item[1] - 2] : null;
			if (before != null && (last.IsName || last.Kind == TokKind.Str) && !last.Is("END") && !last.Is("NULL")
				&& (before.IsOp(")") || before.IsName || before.Kind == TokKind.Var || before.Kind == TokKind.Num || before.Kind == TokKind.Str))
				return new int[] { item[0], item[1] - 1 };
			return item;
		}
	}
}
