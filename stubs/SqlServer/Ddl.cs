// Stands in for Microsoft SQL Server: T-SQL DDL (CREATE TABLE, CREATE INDEX, ALTER TABLE) as SQLite DDL,
// and the SQLite connection with the T-SQL functions and system views the translated SQL calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
	public static class Ddl
	{
		private static int NameEnd(List<Token> t, int i)
		{
			while (i + 1 < t.Count && t[i + 1].IsOp(".")) i += 2;
			return i;
		}

		/// <summary>CREATE TABLE: T-SQL types are kept as declared types; IDENTITY becomes INTEGER PRIMARY KEY AUTOINCREMENT.</summary>
		public static string CreateTable(List<Token> t, Translator tr)
		{
			int i = NameEnd(t, 2);
			Token name = t[i];
			List<int[]> items = Translator.Split(t, i + 2, Translator.Close(t, i + 1, t.Count), ",");
			List<string> defs = new List<string>(), keys = new List<string>();
			long seed = 0;
			foreach (int[] item in items)
			{
				int s = t[item[0]].Is("CONSTRAINT") ? item[0] + 2 : item[0];
				if (t[s].Is("PRIMARY") || t[s].Is("UNIQUE"))
				{
					// table constraint: PRIMARY KEY [CLUSTERED] (a ASC, b) or UNIQUE (...); FOREIGN KEY and CHECK are let go
					StringBuilder cols = new StringBuilder();
					int g = s;
					while (!t[g].IsOp("(")) g++;
					for (int k = g + 1; k < Translator.Close(t, g, item[1]); k++)
						if (t[k].IsName && !t[k].Is("ASC") && !t[k].Is("DESC")) cols.Append(cols.Length > 0 ? ", " : "").Append(t[k].Sql);
					keys.Add((t[s].Is("PRIMARY") ? "PRIMARY KEY (" : "UNIQUE (") + cols + ")");
				}
				else if (!t[s].Is("FOREIGN") && !t[s].Is("CHECK"))
				{
					long columnSeed;
					string def = Column(t, item[0], item[1], tr, out columnSeed);
					if (def != null) defs.Add(def);
					seed = Math.Max(seed, columnSeed);
				}
			}
			foreach (string key in keys)
				if (seed == 0 || !key.StartsWith("PRIMARY")) defs.Add(key);
			string sql = "CREATE " + (name.Text.StartsWith("#") ? "TEMP " : "") + "TABLE " + name.Sql + " (" + string.Join(", ", defs) + ")";
			// SQL Server's IDENTITY(100, 1) writes seq 99 here, so the first row gets 100 as it
			// would there; seeds of 0 or below were raised to 1 when parsed, though SQL Server
			// allows them.
			if (seed > 1) sql += "; INSERT INTO sqlite_sequence (name, seq) VALUES (" + new Token(TokKind.Str, name.Text).Sql + ", " + (seed - 1) + ")";
			return sql;
		}

		/// <summary>A column definition; seed is the IDENTITY seed (0 when the column is no identity).</summary>
		private static string Column(List<Token> t, int s, int e, Translator tr, out long seed)
		{
			seed = 0;
			int i = s + 2;
			if (s + 1 >= e || t[s + 1].Is("AS")) return null;
			if (i < e && t[i].IsOp("(")) i = Translator.Close(t, i, e) + 1;
			string type = Translator.TypeName(t, s + 1, i).Replace("(max)", "");
			StringBuilder sb = new StringBuilder(t[s].Sql).Append(' ').Append(type).Append(Translator.IsChar(type) ? " COLLATE NOCASE" : "");
			for (; i < e; i++)
			{
				Token k = t[i];
				if (k.Is("IDENTITY"))
				{
					// Only the seed of IDENTITY(seed, increment) is read; SQL Server steps by the
					// increment, while SQLite's AUTOINCREMENT steps by one.
					seed = i + 2 < e && t[i + 1].IsOp("(") ? Math.Max(1, long.Parse(t[i + 2].Text, CultureInfo.InvariantCulture)) : 1;
					if (i + 1 < e && t[i + 1].IsOp("(")) i = Translator.Close(t, i + 1, e);
				}
				else if (k.Is("NOT") && t[i + 1].Is("NULL"))
					sb.Append(" NOT NULL");
				else if (k.Is("PRIMARY"))
					sb.Append(" PRIMARY KEY");
				else if (k.Is("UNIQUE"))
					sb.Append(" UNIQUE");
				else if (k.Is("NOT") || k.Is("CONSTRAINT") || k.Is("COLLATE"))
					i++;
				else if (k.Is("DEFAULT"))
				{
					int end = t[i + 1].IsOp("(") ? Translator.Close(t, i + 1, e) + 1 : t[i + 1].IsOp("-") ? i + 3 : i + 2;
					sb.Append(" DEFAULT (").Append(tr.Translate(t, i + 1, end)).Append(')');
					i = end - 1;
				}
				else if (k.Is("CHECK") || k.Is("REFERENCES"))
				{
					while (i + 1 < e && !t[i + 1].IsOp("(")) i++;
					if (i + 1 < e) i = Translator.Close(t, i + 1, e);
				}
			}
			// An identity column loses its declared type, NOT NULL, DEFAULT and other clauses and
			// becomes the rowid key, whereas SQL Server keeps the declared type and makes no key
			// from IDENTITY alone.
			return seed > 0 ? t[s].Sql + " INTEGER PRIMARY KEY AUTOINCREMENT" : sb.ToString();
		}

		/// <summary>CREATE [UNIQUE] [NON]CLUSTERED INDEX name ON table (columns): the index is named table_name, as names are per table in SQL Server.</summary>
		public static string CreateIndex(List<Token> t)
		{
			int i = 1;
			while (!t[i].Is("INDEX")) i++;
			string index = t[i + 1].Text;
			int table = NameEnd(t, i + 3);
			StringBuilder sb = new StringBuilder();
			for (int k = table + 1; k <= Translator.Close(t, table + 1, t.Count); k++)
				sb.Append(t[k].Sql).Append(' ');
			// IF NOT EXISTS makes a second index of the same name a silent no-op, where SQL Server
			// raises an error.
			return "CREATE " + (t[1].Is("UNIQUE") ? "UNIQUE " : "") + "INDEX IF NOT EXISTS \"" + t[table].Text + "_" + index + "\" ON " + t[table].Sql + " " + sb;
		}

		/// <summary>ALTER TABLE: added columns and dropped columns; constraints are let go.</summary>
		public static List<string> AlterTable(List<Token> t, Translator tr)
		{
			List<string> list = new List<string>();
			int i = NameEnd(t, 2);
			if (!t[1].Is("TABLE") || i + 2 >= t.Count) return list;
			Token table = t[i++];
			if (t[i].Is("WITH")) i += 2;
			if (i + 1 >= t.Count) return list;
			// ALTER COLUMN, ADD of a constraint and any other form give an empty list and change
			// nothing, where SQL Server would apply them.
			bool add = t[i].Is("ADD") && !t[i + 1].Is("CONSTRAINT") && !t[i + 1].Is("PRIMARY") && !t[i + 1].Is("FOREIGN") && !t[i + 1].Is("UNIQUE") && !t[i + 1].Is("CHECK");
			if (add || (t[i].Is("DROP") && t[i + 1].Is("COLUMN")))
			{
				foreach (int[] part in Translator.Split(t, add ? i + 1 : i + 2, t.Count, ","))
				{
					long seed;
					string def = add ? Column(t, part[0], part[1], tr, out seed) : t[part[1] - 1].Sql;
					if (def != null) list.Add("ALTER TABLE " + table.Sql + (add ? " ADD COLUMN " : " DROP COLUMN ") + def);
				}
			}
			return list;
		}
	}

	/// <summary>
	/// Opens SQLite connections to the data file, each with the T-SQL functions and system views.
	/// </summary>
	public static class Database
	{
		private const string ObjectType = "CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'X' END";
		private static string _path;
		private static Dictionary<string, Regex> _likes = new Dictionary<string, Regex>();

		public static void Init(string path)
		{
			_path = path;
			using (SqliteConnection c = Open())
			using (SqliteCommand cmd = c.CreateCommand())
			{
				cmd.CommandText = "PRAGMA journal_mode=WAL; CREATE TABLE IF NOT EXISTS __procs (name TEXT PRIMARY KEY COLLATE NOCASE, text TEXT)";
				cmd.ExecuteNonQuery();
			}
		}

		public static SqliteConnection Open()
		{
			SqliteConnection c = new SqliteConnection("Data Source=" + _path + ";Pooling=False");
			c.Open();
			c.DefaultTimeout = 60;
			Functions(c);
			using (SqliteCommand cmd = c.CreateCommand())
			{
				cmd.CommandText = @"CREATE TABLE IF NOT EXISTS main.__procs (name TEXT PRIMARY KEY COLLATE NOCASE, text TEXT);
CREATE TEMP VIEW sysobjects AS SELECT name, rowid AS id, " + ObjectType + " AS xtype, " + ObjectType + @" AS type, 1 AS uid, 0 AS parent_obj
	FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%' AND name <> '__procs'
	UNION ALL SELECT name, 1000000 + rowid, 'P', 'P', 1, 0 FROM main.__procs;
CREATE TEMP VIEW syscolumns AS SELECT o.id, p.name, p.cid + 1 AS colid FROM sysobjects o, pragma_table_info(o.name) p;
CREATE TEMP VIEW sys_objects AS SELECT name, id AS object_id, type, CASE type WHEN 'U' THEN 'USER_TABLE' WHEN 'V' THEN 'VIEW' ELSE 'SQL_STORED_PROCEDURE' END AS type_desc, 1 AS schema_id FROM sysobjects;
CREATE TEMP VIEW sys_tables AS SELECT name, object_id, type, type_desc, schema_id FROM sys_objects WHERE type = 'U';
CREATE TEMP VIEW sys_procedures AS SELECT name, object_id, type, type_desc, schema_id FROM sys_objects WHERE type = 'P';
CREATE TEMP VIEW sys_columns AS SELECT id AS object_id, name, colid AS column_id FROM syscolumns;
CREATE TEMP VIEW information_schema_tables AS SELECT 'ImageVault' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, CASE xtype WHEN 'U' THEN 'BASE TABLE' ELSE 'VIEW' END AS TABLE_TYPE FROM sysobjects WHERE xtype IN ('U', 'V');
CREATE TEMP VIEW information_schema_columns AS SELECT 'ImageVault' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, o.name AS TABLE_NAME, p.name AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, p.type AS DATA_TYPE, CASE p.""notnull"" WHEN 1 THEN 'NO' ELSE 'YES' END AS IS_NULLABLE FROM sysobjects o, pragma_table_info(o.name) p WHERE o.xtype IN ('U', 'V');
CREATE TEMP VIEW information_schema_routines AS SELECT 'ImageVault' AS ROUTINE_CATALOG, 'dbo' AS ROUTINE_SCHEMA, name AS ROUTINE_NAME, 'PROCEDURE' AS ROUTINE_TYPE FROM main.__procs;";
				cmd.ExecuteNonQuery();
			}
			return c;
		}

		private static object N(object v)
		{
			return v is DBNull ? null : v;
		}

		private static void Functions(SqliteConnection c)
		{
			c.CreateFunction("tsql_convert", delegate(object type, object v) { return Conv.Coerce(N(v), Conv.ToStr(type), 0); });
			c.CreateFunction("tsql_convert", delegate(object type, object v, object style) { return Conv.Coerce(N(v), Conv.ToStr(type), N(style) == null ? 0 : (int)Conv.ToLong(style)); });
			c.CreateFunction("tsql_left", delegate(object v, object n) { string s = Conv.ToStr(N(v)); return s == null ? null : s.Substring(0, (int)Math.Min(s.Length, Math.Max(0, Conv.ToLong(n)))); });
			c.CreateFunction("tsql_right", delegate(object v, object n) { string s = Conv.ToStr(N(v)); return s == null ? null : s.Substring(s.Length - (int)Math.Min(s.Length, Math.Max(0, Conv.ToLong(n)))); });
			c.CreateFunction("like", delegate(object pattern, object v) { return Like(pattern, v, null); }, true);
			c.CreateFunction("like", delegate(object pattern, object v, object escape) { return Like(pattern, v, escape); }, true);
			c.CreateFunction("len", delegate(object v) { string s = Conv.ToStr(N(v)); return s == null ? (object)null : (long)s.TrimEnd(' ').Length; });
			c.CreateFunction("isdate", delegate(object v) { DateTime d; return N(v) is string && Conv.TryDate(v, out d) ? 1L : 0L; });
			c.CreateFunction("isnumeric", delegate(object v) { double d; return N(v) != null && double.TryParse(Conv.ToStr(v), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? 1L : 0L; });
			c.CreateFunction("charindex", delegate(object find, object v) { return CharIndex(find, v, 1L); });
			c.CreateFunction("charindex", delegate(object find, object v, object start) { return CharIndex(find, v, start); });
			c.CreateFunction("replicate", delegate(object v, object n) { return N(v) == null ? null : new StringBuilder().Insert(0, Conv.ToStr(v), (int)Math.Max(0, Conv.ToLong(n))).ToString(); });
			c.CreateFunction("space", delegate(object n) { return new string(' ', (int)Math.Max(0, Conv.ToLong(n))); });
			c.CreateFunction("tsql_newid", delegate() { return Guid.NewGuid().ToString().ToUpperInvariant(); });
			c.CreateFunction("tsql_objname", delegate(object v) { string s = Conv.ToStr(N(v)) ?? ""; return s.Substring(s.LastIndexOf('.') + 1).Trim('[', ']', '"'); });
			c.CreateFunction("tsql_objectproperty", delegate(object xtype, object prop)
			{
				// OBJECTPROPERTY(id, 'IsProcedure' | 'IsUserTable' | 'IsTable' | 'IsView') of an object's xtype
				string p = (Conv.ToStr(N(prop)) ?? "").ToLowerInvariant(), want = p == "isprocedure" ? "P" : p == "isview" ? "V" : p == "isusertable" || p == "istable" ? "U" : "";
				return N(xtype) == null ? (object)null : Conv.ToStr(xtype) == want ? 1L : 0L;
			});
			c.CreateFunction("year", delegate(object d) { return N(d) == null ? (object)null : (long)Conv.ToDate(d).Year; });
			c.CreateFunction("month", delegate(object d) { return N(d) == null ? (object)null : (long)Conv.ToDate(d).Month; });
			c.CreateFunction("day", delegate(object d) { return N(d) == null ? (object)null : (long)Conv.ToDate(d).Day; });
			c.CreateFunction("datepart", delegate(object part, object d) { return N(d) == null ? (object)null : DatePart(Conv.ToStr(part), Conv.ToDate(d)); });
			c.CreateFunction("datename", delegate(object part, object d) { return N(d) == null ? null : Conv.ToStr(DatePart(Conv.ToStr(part), Conv.ToDate(d))); });
			c.CreateFunction("dateadd", delegate(object part, object n, object d) { return N(d) == null || N(n) == null ? null : Conv.FormatDate(DateAdd(Conv.ToStr(part), (int)Conv.ToLong(n), Conv.ToDate(d))); });
			c.CreateFunction("datediff", delegate(object part, object a, object b) { return N(a) == null || N(b) == null ? (object)null : DateDiff(Conv.ToStr(part), Conv.ToDate(a), Conv.ToDate(b)); });
		}

		/// <summary>T-SQL LIKE: % and _, [abc], [a-z] and [^a], without regard to case.</summary>
		private static object Like(object pattern, object value, object escape)
		{
			string p = Conv.ToStr(N(pattern)), v = Conv.ToStr(N(value));
			if (p == null || v == null)
				return null;
			string esc = Conv.ToStr(N(escape));
			string key = p + "\0" + esc;
			Regex re;
			lock (_likes)
			{
				if (!_likes.TryGetValue(key, out re))
				{
					StringBuilder sb = new StringBuilder("^");
					for (int i = 0; i < p.Length; i++)
					{
						char c = p[i];
						if (esc != null && esc.Length == 1 && c == esc[0] && i + 1 < p.Length)
							sb.Append(Regex.Escape(p[++i].ToString()));
						else if (c == '%')
							sb.Append(".*");
						else if (c == '_')
							sb.Append('.');
						else if (c == '[' && p.IndexOf(']', i + 1) > i + 1)
						{
							int close = p.IndexOf(']', i + 1);
							string set = p.Substring(i + 1, close - i - 1);
							bool not = set.StartsWith("^");
							sb.Append(not ? "[^" : "[").Append(set.Substring(not ? 1 : 0).Replace("\\", "\\\\").Replace("[", "\\[")).Append(']');
							i = close;
						}
						else
							sb.Append(Regex.Escape(c.ToString()));
					}
					re = new Regex(sb.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
					if (_likes.Count > 2000)
						_likes.Clear();
					_likes[key] = re;
				}
			}
			return re.IsMatch(v) ? 1L : 0L;
		}

		private static object CharIndex(object find, object v, object start)
		{
			string f = Conv.ToStr(N(find)), s = Conv.ToStr(N(v));
			if (f == null || s == null)
				return null;
			int from = (int)Math.Max(1, Conv.ToLong(start ?? 1L)) - 1;
			return from > s.Length ? 0L : (long)(s.IndexOf(f, from, StringComparison.OrdinalIgnoreCase) + 1);
		}

		/// <summary>The DATEPART name: year, quarter, month, dayofyear, day, week, weekday, hour, minute, second or millisecond.</summary>
		private static string Part(string part)
		{
			string p = part.ToLowerInvariant();
			foreach (string names in new string[] { "year yy yyyy", "quarter qq q", "month mm m", "dayofyear dy y", "day dd d", "week wk ww", "weekday dw w", "hour hh", "minute mi n", "second ss s" })
				if (Array.IndexOf(names.Split(' '), p) >= 0) return names.Split(' ')[0];
			// Any name not listed, including an unknown one, is taken as millisecond; SQL Server
			// rejects an unknown date part.
			return "millisecond";
		}

		private static long DatePart(string part, DateTime d)
		{
			switch (Part(part))
			{
				case "year": return d.Year;
				case "quarter": return (d.Month + 2) / 3;
				case "month": return d.Month;
				case "dayofyear": return d.DayOfYear;
				case "day": return d.Day;
				// Week and weekday follow SQL Server's default DATEFIRST of 7 (weeks start on
				// Sunday, Sunday is 1); SET DATEFIRST has no effect here.
				case "week": return (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1;
				case "weekday": return (int)d.DayOfWeek + 1;
				case "hour": return d.Hour;
				case "minute": return d.Minute;
				case "second": return d.Second;
				default: return d.Millisecond;
			}
		}

		private static DateTime DateAdd(string part, int n, DateTime d)
		{
			switch (Part(part))
			{
				case "year": return d.AddYears(n);
				case "quarter": return d.AddMonths(3 * n);
				case "month": return d.AddMonths(n);
				case "week": return d.AddDays(7 * n);
				case "hour": return d.AddHours(n);
				case "minute": return d.AddMinutes(n);
				case "second": return d.AddSeconds(n);
				case "millisecond": return d.AddMilliseconds(n);
				default: return d.AddDays(n);
			}
		}

		/// <summary>DATEDIFF counts the boundaries of the part crossed between a and b.</summary>
		private static long DateDiff(string part, DateTime a, DateTime b)
		{
			switch (Part(part))
			{
				case "year": return b.Year - a.Year;
				case "quarter": return (b.Year - a.Year) * 4 + (b.Month + 2) / 3 - (a.Month + 2) / 3;
				case "month": return (b.Year - a.Year) * 12 + b.Month - a.Month;
				case "week": return (long)Math.Floor((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7);
				case "hour": return Units(b, a, TimeSpan.TicksPerHour);
				case "minute": return Units(b, a, TimeSpan.TicksPerMinute);
				case "second": return Units(b, a, TimeSpan.TicksPerSecond);
				case "millisecond": return Units(b, a, TimeSpan.TicksPerMillisecond);
				default: return Units(b, a, TimeSpan.TicksPerDay);
			}
		}

		private static long Units(DateTime b, DateTime a, long unit)
		{
			return b.Ticks / unit - a.Ticks / unit;
		}
	}
}
