// Stands in for Microsoft SQL Server: runs T-SQL batches and stored procedures statement by statement on SQLite.
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
	/// <summary>
	/// Variables of one batch or procedure call.
	/// </summary>
	public class Scope : ITypeContext
	{
		public Session Session;
		public Dictionary<string, string> Types = new Dictionary<string, string>();
		public Dictionary<string, object> Values = new Dictionary<string, object>();
		public int Return;

		public Scope(Session session)
		{
			Session = session;
		}

		public void Declare(string name, string type, object value)
		{
			Types[name] = type;
			Values[name] = Conv.Coerce(value, type, 0);
		}

		public void Assign(string name, object value)
		{
			if (!Types.ContainsKey(name)) throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
			Values[name] = Conv.Coerce(value, Types[name], 0);
		}

		public string VariableType(string name)
		{
			string type;
			return Types.TryGetValue(name, out type) ? type : null;
		}

		public string ColumnType(string name)
		{
			return Session.ColumnType(name);
		}
	}

	/// <summary>An argument of a procedure call, from an RPC request or an EXEC statement.</summary>
	public class Arg
	{
		public string Name, Target;
		public object Value;
		public bool Output, Supplied = true;
		public TdsType WireType;
		public int Ordinal;
	}

	public class ProcParam
	{
		public string Name, Type;
		public List<Token> Default;
		public bool Output;
	}

	public class ProcDef
	{
		public string Name;
		public List<ProcParam> Params = new List<ProcParam>();
		public List<Stmt> Body;
	}

	/// <summary>
	/// One client connection: its SQLite connection, its transaction, and the interpreter of its batches.
	/// Procedures are kept as text in the table __procs of the data file.
	/// </summary>
	public class Session
	{
		private enum Flow { Next, Return, Break, Continue }

		private static Dictionary<string, ProcDef> _procCache = new Dictionary<string, ProcDef>();
		private static long _descriptor;

		public SqliteConnection Conn;
		public TokenWriter Out;
		public bool NoCount;
		public int TranCount, Depth;
		public long RowCount;
		private byte[] _transaction = new byte[8];
		private Dictionary<string, string> _columns;
		private long _schemaVersion = -1;

		public Session(SqliteConnection conn)
		{
			Conn = conn;
		}

		private object Scalar(string sql, string n)
		{
			using (SqliteCommand cmd = Conn.CreateCommand())
			{
				cmd.CommandText = sql;
				if (n != null) cmd.Parameters.AddWithValue("@n", n);
				return cmd.ExecuteScalar();
			}
		}

		/// <summary>Forgets the column types when another connection changed the schema.</summary>
		public void CheckSchema()
		{
			long v = (long)Scalar("PRAGMA schema_version", null);
			if (v != _schemaVersion) _columns = null;
			_schemaVersion = v;
		}

		/// <summary>The declared type of a column of that name in any table (for typing result sets and '+').</summary>
		public string ColumnType(string name)
		{
			if (_columns == null)
			{
				_columns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				using (SqliteCommand cmd = Conn.CreateCommand())
				{
					cmd.CommandText = "SELECT p.name, p.type FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type IN ('table','view') AND p.type <> '' ORDER BY m.rowid, p.cid";
					using (SqliteDataReader r = cmd.ExecuteReader())
						while (r.Read())
							if (!_columns.ContainsKey(r.GetString(0))) _columns[r.GetString(0)] = r.GetString(1);
				}
			}
			string type;
			return _columns.TryGetValue(name, out type) ? type : null;
		}

		// ----- transactions -----

		public void Begin()
		{
			if (TranCount++ > 0) return;
			Scalar("BEGIN IMMEDIATE", null);
			_transaction = BitConverter.GetBytes(System.Threading.Interlocked.Increment(ref _descriptor));
			Out.EnvChange(8, _transaction, new byte[0]);
		}

		public void Commit()
		{
			if (TranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
			if (--TranCount > 0) return;
			Scalar("COMMIT", null);
			Out.EnvChange(9, new byte[0], _transaction);
		}

		public void Rollback(bool quiet)
		{
			if (TranCount == 0 && quiet) return;
			if (TranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
			TranCount = 0;
			Scalar("ROLLBACK", null);
			if (Out != null) Out.EnvChange(10, new byte[0], _transaction);
		}

		// ----- statements -----

		public void RunBatch(string sql, Scope scope)
		{
			ExecList(Parser.Parse(sql), scope);
		}

		private Flow ExecList(List<Stmt> list, Scope sc)
		{
			foreach (Stmt s in list)
			{
				Flow f = Exec(s, sc);
				if (f != Flow.Next) return f;
			}
			return Flow.Next;
		}

		private Flow Exec(Stmt s, Scope sc)
		{
			if (s.Kind == "block") return ExecList(s.Body, sc);
			if (s.Kind == "if") return Truth(s.Toks, sc) ? Exec(s.Then, sc) : s.Else != null ? Exec(s.Else, sc) : Flow.Next;
			if (s.Kind == "while")
			{
				while (Truth(s.Toks, sc))
				{
					Flow f = Exec(s.Then, sc);
					if (f == Flow.Break) break;
					if (f == Flow.Return) return f;
				}
				return Flow.Next;
			}
			if (s.Kind == "createproc")
			{
				CreateProc(s.Toks);
				return Flow.Next;
			}
			List<Token> t = s.Toks;
			List<int[]> items;
			string first = s.First;
			if (first == "RETURN")
			{
				sc.Return = t.Count > 1 ? (int)Conv.ToLong(Eval(t, 1, t.Count, sc)) : 0;
				return Flow.Return;
			}
			if (first == "BREAK") return Flow.Break;
			if (first == "CONTINUE") return Flow.Continue;
			// Further down, SAVE, PRINT, USE, GRANT, DENY and REVOKE are accepted and do nothing
			// in this stub. SQL Server acts on them; for instance, PRINT sends its text to the
			// client as an informational message.
			if (first == "DECLARE") Declare(t, sc);
			else if (first == "SET") Set(t, sc);
			else if (first == "EXEC" || first == "EXECUTE") ExecStatement(t, sc);
			else if (first == "BEGIN") Begin();
			else if (first == "COMMIT") Commit();
			else if (first == "ROLLBACK") Rollback(false);
			else if (first == "RAISERROR") RaiseError(t, sc);
			else if (first == "SAVE" || first == "PRINT" || first == "USE" || first == "GRANT" || first == "DENY" || first == "REVOKE") return Flow.Next;
			else if (first == "CREATE" || first == "DROP" || first == "ALTER")
			{
				if (first == "DROP") Drop(t, sc);
				else if (first == "ALTER") foreach (string sql in Ddl.AlterTable(t, new Translator(sc))) Query(sql, sc);
				else if (t[1].Is("TABLE")) Query(Ddl.CreateTable(t, new Translator(sc)), sc);
				else if (t[1].Is("INDEX") || t[1].Is("UNIQUE") || t[1].Is("CLUSTERED") || t[1].Is("NONCLUSTERED")) Query(Ddl.CreateIndex(t), sc);
				else Query(t, sc);
				_columns = null;
			}
			else if (first == "TRUNCATE")
			{
				// TRUNCATE TABLE runs here as DELETE FROM, so it is reported to the client with a
				// row count. SQL Server sends no row count for TRUNCATE, and it also resets the
				// identity seed.
				t = new List<Token>(t);
				t[0] = new Token(TokKind.Word, "DELETE");
				t[1] = new Token(TokKind.Word, "FROM");
				Query(t, sc);
			}
			else if (first == "SELECT" && (items = Translator.SelectItems(t, 0, t.Count)).Count > 0 && items[0][1] - items[0][0] > 1 && t[items[0][0]].Kind == TokKind.Var && t[items[0][0] + 1].IsOp("="))
				SelectAssign(t, items, sc);
			else
				Query(t, sc);
			return Flow.Next;
		}

		private void Set(List<Token> t, Scope sc)
		{
			// Only SET @var = expression, the compound SET @var op= expression, and SET NOCOUNT
			// have an effect here. Every other SET option is silently ignored, unlike SQL Server,
			// where options such as XACT_ABORT change behaviour.
			if (t.Count > 2 && t[1].Kind == TokKind.Var && t[2].IsOp("="))
				sc.Assign(t[1].Text, Eval(t, 3, t.Count, sc));
			else if (t.Count > 3 && t[1].Kind == TokKind.Var && t[3].IsOp("="))
			{
				// SET @a += x
				List<Token> e = new List<Token>(t);
				e[3] = new Token(TokKind.Op, "(");
				e.Add(new Token(TokKind.Op, ")"));
				sc.Assign(t[1].Text, Eval(e, 1, e.Count, sc));
			}
			else if (t.Count > 2 && t[1].Is("NOCOUNT"))
				NoCount = t[2].Is("ON");
		}

		private void Declare(List<Token> t, Scope sc)
		{
			foreach (int[] part in Translator.Split(t, 1, t.Count, ","))
			{
				int i = part[0];
				// Cursor declarations are refused in this stub, while SQL Server accepts DECLARE
				// name CURSOR.
				if (t[i].Kind != TokKind.Var) throw new SqlError(102, "The stand-in declares variables only (no cursors).");
				string name = t[i++].Text;
				if (t[i].Is("AS")) i++;
				// Table variables are refused in this stub, while SQL Server accepts DECLARE @t
				// TABLE (...).
				if (t[i].Is("TABLE")) throw new SqlError(102, "The stand-in has no table variables.");
				int st = i++;
				if (i < part[1] && t[i].IsOp("(")) i = Translator.Close(t, i, part[1]) + 1;
				sc.Declare(name, Translator.TypeName(t, st, i), i < part[1] && t[i].IsOp("=") ? Eval(t, i + 1, part[1], sc) : null);
			}
		}

		private void RaiseError(List<Token> t, Scope sc)
		{
			List<int[]> args = Translator.Split(t, 2, t[1].IsOp("(") ? Translator.Close(t, 1, t.Count) : t.Count, ",");
			string msg = Conv.ToStr(Eval(t, args[0][0], args[0][1], sc)) ?? "";
			int severity = args.Count > 1 ? (int)Conv.ToLong(Eval(t, args[1][0], args[1][1], sc)) : 16;
			for (int n = 3; n < args.Count && msg.IndexOf('%') >= 0 && msg.IndexOf('%') + 1 < msg.Length; n++)
			{
				int at = msg.IndexOf('%');
				msg = msg.Substring(0, at) + Conv.ToStr(Eval(t, args[n][0], args[n][1], sc)) + msg.Substring(at + 2);
			}
			// A severity of 10 or less returns without sending anything. SQL Server sends such a
			// RAISERROR to the client as an informational message.
			if (severity <= 10) return;
			SqlError e = new SqlError(50000, msg);
			// The severity is cut to 18 here. In SQL Server, a severity from 19 to 25 is kept when
			// WITH LOG is given, and otherwise raises a different error. Only the simplest
			// substitution is done: each argument after the state replaces the next two-character
			// '%' specifier. Width, precision and flags are not read, as SQL Server's printf-style
			// formatting would.
			e.Class = (byte)Math.Min(severity, 18);
			throw e;
		}

		private void Drop(List<Token> t, Scope sc)
		{
			string what = t[1].Text.ToUpperInvariant();
			bool ifExists = t.Count > 3 && t[2].Is("IF") && t[3].Is("EXISTS");
			foreach (int[] part in Translator.Split(t, ifExists ? 4 : 2, t.Count, ","))
			{
				string name = t[part[1] - 1].Text;
				if (what == "PROC" || what == "PROCEDURE")
				{
					using (SqliteCommand cmd = Conn.CreateCommand())
					{
						cmd.CommandText = "DELETE FROM __procs WHERE name = @n";
						cmd.Parameters.AddWithValue("@n", name);
						if (cmd.ExecuteNonQuery() == 0 && !ifExists) throw new SqlError(3701, "Cannot drop the procedure '" + name + "', because it does not exist or you do not have permission.");
					}
				}
				else if (what == "INDEX")
				{
					// DROP INDEX table.index or DROP INDEX index ON table; indexes are kept as "table_index"
					bool on = part[1] - part[0] >= 3 && t[part[1] - 2].Is("ON");
					if (on || (part[1] - part[0] >= 3 && t[part[1] - 2].IsOp(".")))
						name = on ? name + "_" + t[part[1] - 3].Text : t[part[1] - 3].Text + "_" + name;
					Query("DROP INDEX IF EXISTS \"" + name + "\"", sc);
				}
				else if (what == "TABLE" || what == "VIEW")
					Query("DROP " + what + (ifExists ? " IF EXISTS " : " ") + new Token(TokKind.Ident, name).Sql, sc);
			}
		}

		// ----- expressions and queries -----

		private SqliteCommand Command(string sql, Translator tr, Scope sc)
		{
			SqliteCommand cmd = Conn.CreateCommand();
			cmd.CommandText = sql;
			foreach (string v in tr.Variables)
			{
				object value;
				// @@SPID is always 51 in this stub, whereas SQL Server gives each connection its
				// own session id.
				if (v == "@__rowcount") value = RowCount;
				else if (v == "@__trancount") value = (long)TranCount;
				else if (v == "@__spid") value = 51L;
				else if (!sc.Values.TryGetValue(v, out value)) throw new SqlError(137, "Must declare the scalar variable \"" + v + "\".");
				cmd.Parameters.AddWithValue(v, value ?? DBNull.Value);
			}
			return cmd;
		}

		public object Eval(List<Token> t, int s, int e, Scope sc)
		{
			if (s >= e) throw new SqlError(102, "Incorrect syntax: an expression is missing.");
			Translator tr = new Translator(sc);
			using (SqliteCommand cmd = Command("SELECT " + tr.Translate(t, s, e), tr, sc))
			{
				object v = cmd.ExecuteScalar();
				return v is DBNull ? null : v;
			}
		}

		private bool Truth(List<Token> t, Scope sc)
		{
			Translator tr = new Translator(sc);
			using (SqliteCommand cmd = Command("SELECT CASE WHEN (" + tr.Translate(t) + ") THEN 1 ELSE 0 END", tr, sc))
				return (long)cmd.ExecuteScalar() == 1;
		}

		private void Query(List<Token> t, Scope sc)
		{
			List<int[]> items = t[0].Is("SELECT") ? Translator.SelectItems(t, 0, t.Count) : null;
			int into = items != null && items.Count > 0 ? items[items.Count - 1][1] : -1;
			if (into >= 0 && into + 1 < t.Count && t[into].Is("INTO"))
			{
				// SELECT ... INTO table FROM ...
				List<Token> sel = new List<Token>(t);
				Token name = sel[into + 1];
				sel.RemoveRange(into, 2);
				Translator tr2 = new Translator(sc);
				string body = tr2.Translate(sel);
				QueryTyped("CREATE " + (name.Text.StartsWith("#") ? "TEMP " : "") + "TABLE " + name.Sql + " AS " + body, tr2, sc, null);
				return;
			}
			if ((t[0].Is("DELETE") && t.Count > 1 && !t[1].Is("FROM")) || (t[0].Is("INSERT") && t.Count > 1 && !t[1].Is("INTO")))
			{
				t = new List<Token>(t);
				t.Insert(1, new Token(TokKind.Word, t[0].Is("DELETE") ? "FROM" : "INTO"));
			}
			Translator tr = new Translator(sc);
			QueryTyped(tr.Translate(t), tr, sc, t);
		}

		private void Query(string sql, Scope sc)
		{
			QueryTyped(sql, new Translator(sc), sc, null);
		}

		/// <summary>Runs one SQLite statement; its result set or row count goes to the client.</summary>
		private void QueryTyped(string sql, Translator tr, Scope sc, List<Token> tsql)
		{
			using (SqliteCommand cmd = Command(sql, tr, sc))
			using (SqliteDataReader r = cmd.ExecuteReader())
			{
				byte done = Depth > 0 ? TokenWriter.TokDoneInProc : TokenWriter.TokDone;
				ushort status = (ushort)(TokenWriter.DoneMore | (NoCount ? 0 : TokenWriter.DoneCount));
				string first = tsql != null ? tsql[0].Text.ToUpperInvariant() : "";
				if (r.FieldCount == 0)
				{
					RowCount = Math.Max(0, r.RecordsAffected);
					if (first == "INSERT" || first == "UPDATE" || first == "DELETE")
						Out.Done(done, status, (ushort)(first == "INSERT" ? 0xC3 : first == "DELETE" ? 0xC4 : 0xC5), RowCount);
					return;
				}
				string[] decl = new string[r.FieldCount];
				for (int i = 0; i < r.FieldCount; i++)
					decl[i] = r.GetDataTypeName(i);
				List<object[]> rows = new List<object[]>();
				while (r.Read())
				{
					object[] row = new object[r.FieldCount];
					r.GetValues(row);
					rows.Add(row);
				}
				List<int[]> items = first == "SELECT" ? Translator.SelectItems(tsql, 0, tsql.Count) : null;
				if (items != null && items.Count != r.FieldCount) items = null;
				tr.Statement = tsql;
				List<Column> cols = new List<Column>();
				for (int i = 0; i < r.FieldCount; i++)
				{
					// the type: declared type of a table column, else read off the T-SQL expression, else off the values
					string type = decl[i] == "INTEGER" || decl[i] == "REAL" || decl[i] == "TEXT" || decl[i] == "BLOB" || decl[i] == "" ? null : decl[i];
					int[] item = items != null ? Translator.WithoutAlias(tsql, items[i]) : null;
					if (type == null && item != null) type = tr.InferType(tsql, item[0], item[1]);
					int scale;
					string byValue = ValueType(rows, i, out scale);
					Column c = new Column();
					c.Type = TdsType.ForSqlType(type ?? byValue, scale);
					c.Name = r.GetName(i);
					// an expression without alias has no name
					int n = item != null ? item[1] - item[0] : 0;
					if (item != null && item[1] == items[i][1] && !(n == 1 && tsql[item[0]].IsName) && !(n == 3 && tsql[item[0] + 1].IsOp(".")) && !tsql[item[1] - 1].IsOp("*"))
						c.Name = "";
					cols.Add(c);
				}
				Out.ColMetadata(cols);
				foreach (object[] row in rows)
					Out.Row(cols, row);
				RowCount = rows.Count;
				Out.Done(done, status, 0xC1, rows.Count);
			}
		}

		private static string ValueType(List<object[]> rows, int i, out int scale)
		{
			bool isLong = false, isDouble = false, isText = false, isBlob = false, big = false;
			scale = 0;
			foreach (object[] row in rows)
			{
				object v = row[i];
				if (v is long)
				{
					isLong = true;
					big |= (long)v > int.MaxValue || (long)v < int.MinValue;
				}
				else if (v is double)
				{
					isDouble = true;
					while (scale < 10 && Math.Round((double)v, scale) != (double)v) scale++;
				}
				isText |= v is string;
				isBlob |= v is byte[];
			}
			return isText ? "nvarchar" : isBlob ? "varbinary" : isDouble ? "float" : isLong && big ? "bigint" : "int";
		}

		/// <summary>SELECT @a = x, @b = y FROM ...: the variables get the values of the last row.</summary>
		private void SelectAssign(List<Token> t, List<int[]> items, Scope sc)
		{
			List<Token> sel = new List<Token>(t.GetRange(0, items[0][0]));
			List<string> targets = new List<string>();
			foreach (int[] item in items)
			{
				if (t[item[0]].Kind != TokKind.Var || !t[item[0] + 1].IsOp("="))
					throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
				if (targets.Count > 0) sel.Add(new Token(TokKind.Op, ","));
				targets.Add(t[item[0]].Text);
				sel.AddRange(t.GetRange(item[0] + 2, item[1] - item[0] - 2));
			}
			int end = items[items.Count - 1][1];
			sel.AddRange(t.GetRange(end, t.Count - end));
			Translator tr = new Translator(sc);
			using (SqliteCommand cmd = Command(tr.Translate(sel), tr, sc))
			using (SqliteDataReader r = cmd.ExecuteReader())
			{
				RowCount = 0;
				for (; r.Read(); RowCount++)
					for (int i = 0; i < targets.Count; i++)
						sc.Assign(targets[i], r.IsDBNull(i) ? null : r.GetValue(i));
			}
		}

		/// <summary>A SQLite error as the SQL Server error a client would see.</summary>
		public static SqlError Map(SqliteException e)
		{
			string m = e.Message;
			int a = m.IndexOf('\''), b = m.LastIndexOf('\'');
			if (b > a) m = m.Substring(a + 1, b - a - 1);
			if (m.StartsWith("no such table: ")) return new SqlError(208, "Invalid object name '" + m.Substring(15) + "'.");
			if (m.StartsWith("no such column: ")) return new SqlError(207, "Invalid column name '" + m.Substring(16) + "'.");
			if (m.StartsWith("UNIQUE constraint failed")) return new SqlError(2627, "Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key (" + m.Substring(25).Trim() + ").");
			if (m.StartsWith("NOT NULL constraint failed: ")) return new SqlError(515, "Cannot insert the value NULL into column '" + m.Substring(28) + "'; column does not allow nulls.");
			if (m.EndsWith(" already exists")) return new SqlError(2714, "There is already an object named '" + m.Substring(m.IndexOf(' ') + 1).Replace(" already exists", "") + "' in the database.");
			return new SqlError(m.Contains("syntax error") ? 102 : 50000, m);
		}

		// ----- procedures -----

		private void CreateProc(List<Token> t)
		{
			// CREATE FUNCTION and CREATE TRIGGER are refused here, while SQL Server supports both.
			if (t[1].Is("FUNCTION") || t[1].Is("TRIGGER")) throw new SqlError(2812, "The stand-in keeps no functions or triggers.");
			StringBuilder sb = new StringBuilder("CREATE");
			for (int i = 1; i < t.Count; i++)
				sb.Append(' ').Append(t[i].Kind == TokKind.Var ? t[i].Text : t[i].Sql);
			ProcDef def = ParseProc(sb.ToString());
			using (SqliteCommand cmd = Conn.CreateCommand())
			{
				// ALTER PROCEDURE on a name that does not exist simply creates the procedure here.
				// SQL Server reports an error for that case.
				cmd.CommandText = (t[0].Is("ALTER") ? "INSERT OR REPLACE" : "INSERT") + " INTO __procs (name, text) VALUES (@n, @t)";
				cmd.Parameters.AddWithValue("@n", def.Name);
				cmd.Parameters.AddWithValue("@t", sb.ToString());
				try
				{
					cmd.ExecuteNonQuery();
				}
				catch (SqliteException)
				{
					throw new SqlError(2714, "There is already an object named '" + def.Name + "' in the database.");
				}
			}
		}

		private static ProcDef ParseProc(string text)
		{
			ProcDef def;
			lock (_procCache)
				if (_procCache.TryGetValue(text, out def)) return def;
			List<Token> t = Lexer.Tokenize(text);
			def = new ProcDef();
			int i = 2;
			while (t[i + 1].IsOp(".")) i += 2;
			def.Name = t[i++].Text;
			bool paren = t[i].IsOp("(");
			if (paren) i++;
			while (t[i].Kind == TokKind.Var)
			{
				ProcParam p = new ProcParam();
				p.Name = t[i++].Text;
				if (t[i].Is("AS")) i++;
				int st = i++;
				if (t[i].IsOp("(")) i = Translator.Close(t, i, t.Count) + 1;
				p.Type = Translator.TypeName(t, st, i);
				if (t[i].Is("VARYING")) i++;
				if (t[i].IsOp("="))
					for (p.Default = new List<Token>(), i++; !(t[i].IsOp(",") || t[i].IsOp(")") || t[i].Is("OUTPUT") || t[i].Is("OUT") || t[i].Is("READONLY") || t[i].Is("AS") || t[i].Is("WITH")); i++)
						p.Default.Add(t[i]);
				p.Output = t[i].Is("OUTPUT") || t[i].Is("OUT");
				if (p.Output) i++;
				if (t[i].Is("READONLY")) i++;
				if (t[i].IsOp(",")) i++;
				def.Params.Add(p);
			}
			if (paren && t[i].IsOp(")")) i++;
			if (t[i].Is("WITH"))
				for (i++; !t[i].Is("AS"); i++)
					if (t[i].Is("EXECUTE") || t[i].Is("EXEC")) i += 2;
			if (!t[i].Is("AS")) throw new SqlError(156, "Incorrect syntax near '" + t[i].Text + "' in procedure " + def.Name + ".");
			def.Body = new Parser(t.GetRange(i + 1, t.Count - i - 1)).ParseAll();
			lock (_procCache)
				_procCache[text] = def;
			return def;
		}

		/// <summary>EXEC [@rc =] proc [@p =] value [OUTPUT], ... and EXEC (string).</summary>
		private void ExecStatement(List<Token> t, Scope sc)
		{
			int i = 1;
			string retVar = null;
			if (t[i].Kind == TokKind.Var && t.Count > i + 1 && t[i + 1].IsOp("="))
			{
				retVar = t[i].Text;
				i += 2;
			}
			if (t[i].IsOp("("))
			{
				RunBatch(Conv.ToStr(Eval(t, i + 1, Translator.Close(t, i, t.Count), sc)), new Scope(this));
				return;
			}
			string name;
			if (t[i].Kind == TokKind.Var)
				name = Conv.ToStr(Eval(t, i, ++i, sc));
			else
			{
				while (i + 1 < t.Count && t[i + 1].IsOp(".")) i += 2;
				name = t[i++].Text;
			}
			List<Arg> args = new List<Arg>();
			foreach (int[] part in i < t.Count ? Translator.Split(t, i, t.Count, ",") : new List<int[]>())
			{
				Arg a = new Arg();
				int s = part[0], e = part[1];
				if (t[s].Kind == TokKind.Var && s + 1 < e && t[s + 1].IsOp("="))
				{
					a.Name = t[s].Text;
					s += 2;
				}
				a.Output = t[e - 1].Is("OUTPUT") || t[e - 1].Is("OUT");
				if (a.Output && --e - s == 1 && t[s].Kind == TokKind.Var) a.Target = t[s].Text;
				a.Supplied = !(e - s == 1 && t[s].Is("DEFAULT"));
				if (a.Supplied) a.Value = Eval(t, s, e, sc);
				args.Add(a);
			}
			int status = CallProc(name, args);
			foreach (Arg a in args)
				if (a.Target != null) sc.Assign(a.Target, a.Value);
			if (retVar != null) sc.Assign(retVar, (long)status);
		}

		/// <summary>Calls a stored procedure (or sp_executesql); output arguments get their new values.</summary>
		public int CallProc(string name, List<Arg> args)
		{
			name = name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']');
			Scope ps = new Scope(this);
			List<Stmt> body;
			List<ProcParam> pars = new List<ProcParam>();
			int first = 0;
			if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
			{
				// sp_executesql @stmt, N'@a int, @b nvarchar(10) OUTPUT', @a = ..., @b = ...
				if (args.Count == 0) throw new SqlError(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
				body = Parser.Parse(Conv.ToStr(args[0].Value) ?? "");
				List<Token> t = Lexer.Tokenize(args.Count > 1 ? Conv.ToStr(args[1].Value) ?? "" : "");
				foreach (int[] part in Translator.Split(t, 0, t.Count, ","))
				{
					ProcParam p = new ProcParam();
					int e = part[1];
					p.Output = t[e - 1].Is("OUTPUT") || t[e - 1].Is("OUT");
					p.Name = t[part[0]].Text;
					p.Type = Translator.TypeName(t, part[0] + 1, p.Output ? e - 1 : e);
					pars.Add(p);
				}
				first = Math.Min(2, args.Count);
			}
			else
			{
				string text = Scalar("SELECT text FROM __procs WHERE name = @n", name) as string;
				if (text == null) throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
				ProcDef def = ParseProc(text);
				body = def.Body;
				pars = def.Params;
			}
			Arg[] bound = new Arg[pars.Count];
			for (int n = first; n < args.Count; n++)
			{
				int at = -1;
				for (int k = 0; k < pars.Count; k++)
					if (args[n].Name != null ? string.Equals(pars[k].Name, args[n].Name, StringComparison.OrdinalIgnoreCase) : k == n - first) at = k;
				if (at < 0 && args[n].Name == null) throw new SqlError(8144, "Procedure or function " + name + " has too many arguments specified.");
				if (at < 0) throw new SqlError(8145, args[n].Name + " is not a parameter for procedure " + name + ".");
				bound[at] = args[n];
			}
			for (int k = 0; k < pars.Count; k++)
			{
				ProcParam p = pars[k];
				if ((bound[k] == null || !bound[k].Supplied) && p.Default == null)
					throw new SqlError(201, "Procedure or function '" + name + "' expects parameter '" + p.Name + "', which was not supplied.");
				ps.Declare(p.Name.ToLowerInvariant(), p.Type, bound[k] != null && bound[k].Supplied ? bound[k].Value : Eval(p.Default, 0, p.Default.Count, ps));
			}
			bool noCount = NoCount;
			Depth++;
			try
			{
				ExecList(body, ps);
			}
			catch (SqliteException e)
			{
				SqlError se = Map(e);
				se.Procedure = name;
				throw se;
			}
			catch (SqlError e)
			{
				if (e.Procedure.Length == 0) e.Procedure = name;
				throw;
			}
			finally
			{
				Depth--;
				NoCount = noCount;
			}
			for (int k = 0; k < pars.Count; k++)
				if (bound[k] != null && bound[k].Output && pars[k].Output) bound[k].Value = ps.Values[pars[k].Name.ToLowerInvariant()];
			return ps.Return;
		}
	}
}
