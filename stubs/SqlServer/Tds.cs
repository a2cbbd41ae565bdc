// Stands in for Microsoft SQL Server: the TDS wire format (packets, tokens, type info and values)
// as Mono's System.Data.SqlClient (TDS 7.4) speaks it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServer
{
	/// <summary>
	/// Reads whole messages from the client and sends token streams back in packets.
	/// </summary>
	public class TdsStream
	{
		public const byte SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, TransactionManager = 14, Login7 = 16, PreLogin = 18;

		private NetworkStream _stream;
		public int PacketSize = 4096;
		public bool ResetRequested;

		public TdsStream(NetworkStream stream)
		{
			_stream = stream;
		}

		/// <summary>Reads one message (all packets up to end of message); returns its type or -1 at end of stream.</summary>
		public int ReadMessage(out byte[] data)
		{
			MemoryStream ms = new MemoryStream();
			byte[] header = new byte[8];
			data = null;
			ResetRequested = false;
			while (true)
			{
				if (!ReadFully(header)) return -1;
				if ((header[1] & 0x18) != 0) ResetRequested = true;
				byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
				if (!ReadFully(body)) return -1;
				ms.Write(body, 0, body.Length);
				if ((header[1] & 0x01) != 0) break;
			}
			data = ms.ToArray();
			return header[0];
		}

		private bool ReadFully(byte[] buffer)
		{
			for (int read = 0, n; read < buffer.Length; read += n)
			{
				n = _stream.Read(buffer, read, buffer.Length - read);
				if (n <= 0) return false;
			}
			return true;
		}

		public void Send(byte type, byte[] payload)
		{
			int offset = 0;
			byte packetId = 1;
			do
			{
				int n = Math.Min(PacketSize - 8, payload.Length - offset);
				byte[] packet = new byte[n + 8];
				packet[0] = type;
				packet[1] = (byte)(offset + n >= payload.Length ? 1 : 0);
				packet[2] = (byte)((n + 8) >> 8);
				packet[3] = (byte)(n + 8);
				// Header bytes 4 and 5 (the SPID) and the window byte stay zero here, whereas SQL
				// Server puts the session's SPID in bytes 4 and 5.
				packet[6] = packetId++;
				Buffer.BlockCopy(payload, offset, packet, 8, n);
				_stream.Write(packet, 0, packet.Length);
				offset += n;
			}
			while (offset < payload.Length);
			_stream.Flush();
		}
	}

	/// <summary>
	/// A TDS type: the type byte with its length, precision and scale.
	/// </summary>
	public class TdsType
	{
		public const byte IntN = 0x26, BitN = 0x68, FloatN = 0x6D, DateTimeN = 0x6F, DecimalN = 0x6A, NumericN = 0x6C, Guid = 0x24,
			NVarChar = 0xE7, NChar = 0xEF, VarChar = 0xA7, Char = 0xAF, VarBinary = 0xA5, Binary = 0xAD;
		public static readonly byte[] Collation = new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 };

		public byte Type;
		public int MaxLength;
		public byte Precision, Scale;

		public TdsType(byte type, int maxLength)
		{
			Type = type;
			MaxLength = maxLength;
		}

		private bool IsString
		{
			get { return Type == NVarChar || Type == NChar || Type == VarChar || Type == Char; }
		}

		private bool IsBinary
		{
			get { return Type == VarBinary || Type == Binary; }
		}

		/// <summary>The TDS type of a result column of a T-SQL type such as "int", "nvarchar(50)" or "decimal(18,2)".</summary>
		public static TdsType ForSqlType(string sqlType, int scale)
		{
			string t = (sqlType ?? "nvarchar").ToLowerInvariant();
			if (t.IndexOf('(') >= 0) t = t.Substring(0, t.IndexOf('('));
			switch (t.Trim())
			{
				case "int": case "integer": return new TdsType(IntN, 4);
				case "bigint": return new TdsType(IntN, 8);
				case "smallint": return new TdsType(IntN, 2);
				case "tinyint": return new TdsType(IntN, 1);
				case "bit": return new TdsType(BitN, 1);
				case "float": case "double": return new TdsType(FloatN, 8);
				case "real": return new TdsType(FloatN, 4);
				// date, smalldatetime and datetime2 all go out here as an 8-byte DATETIMEN, unlike
				// SQL Server, which describes date and datetime2 with their own TDS types and
				// smalldatetime with 4 bytes.
				case "datetime": case "smalldatetime": case "date": case "datetime2": return new TdsType(DateTimeN, 8);
				case "uniqueidentifier": return new TdsType(Guid, 16);
				case "decimal": case "numeric": case "money": case "smallmoney":
					// Every decimal column claims precision 38 here, and money and smallmoney
					// become DECIMALN with scale 4, whereas SQL Server sends the declared
					// precision and uses MONEYN for money types.
					TdsType d = new TdsType(DecimalN, 17);
					d.Precision = 38;
					d.Scale = (byte)(t.EndsWith("money") ? 4 : scale);
					return d;
				case "binary": case "varbinary": case "image": case "timestamp": case "rowversion":
					return new TdsType(VarBinary, 0xFFFF);
				default: return new TdsType(NVarChar, 0xFFFF);
			}
		}

		/// <summary>Reads the TYPE_INFO of an RPC parameter.</summary>
		public static TdsType Read(BinaryReader r)
		{
			TdsType t = new TdsType(r.ReadByte(), 0);
			switch (t.Type)
			{
				case IntN: case BitN: case FloatN: case DateTimeN: case Guid:
					t.MaxLength = r.ReadByte();
					break;
				case DecimalN: case NumericN:
					t.MaxLength = r.ReadByte();
					t.Precision = r.ReadByte();
					t.Scale = r.ReadByte();
					break;
				case NVarChar: case NChar: case VarChar: case Char:
					t.MaxLength = r.ReadUInt16();
					r.ReadBytes(5);
					break;
				case VarBinary: case Binary:
					t.MaxLength = r.ReadUInt16();
					break;
				// Parameters of any other TDS type, such as date, datetime2, money or text, are
				// refused here with error 8009, while SQL Server accepts them.
				default:
					throw new SqlError(8009, "The stand-in takes no parameters of TDS type 0x" + t.Type.ToString("X2") + " (use int, bigint, smallint, tinyint, bit, float, decimal, datetime, uniqueidentifier, (n)varchar or varbinary).");
			}
			return t;
		}

		public void Write(BinaryWriter w)
		{
			w.Write(Type);
			if (Type == DecimalN || Type == NumericN)
			{
				w.Write((byte)MaxLength);
				w.Write(Precision);
				w.Write(Scale);
			}
			else if (IsString || IsBinary)
			{
				w.Write((ushort)MaxLength);
				if (IsString) w.Write(Collation);
			}
			else
				w.Write((byte)MaxLength);
		}

		/// <summary>Reads a value of this type into the form the database keeps: long, double, string, byte[] or null.</summary>
		public object ReadValue(BinaryReader r)
		{
			if (IsString || IsBinary)
			{
				byte[] bytes = null;
				if (MaxLength == 0xFFFF)
				{
					if (r.ReadUInt64() == 0xFFFFFFFFFFFFFFFF) return null;
					MemoryStream ms = new MemoryStream();
					for (int chunk; (chunk = r.ReadInt32()) != 0; )
						ms.Write(r.ReadBytes(chunk), 0, chunk);
					bytes = ms.ToArray();
				}
				else
				{
					ushort n = r.ReadUInt16();
					if (n == 0xFFFF) return null;
					bytes = r.ReadBytes(n);
				}
				if (IsBinary) return bytes;
				return Type == VarChar || Type == Char ? Encoding.Latin1.GetString(bytes) : Encoding.Unicode.GetString(bytes);
			}
			int len = r.ReadByte();
			if (len == 0) return null;
			switch (Type)
			{
				case IntN:
					if (len == 1) return (long)r.ReadByte();
					if (len == 2) return (long)r.ReadInt16();
					return len == 4 ? r.ReadInt32() : r.ReadInt64();
				case BitN:
					return r.ReadByte() != 0 ? 1L : 0L;
				case FloatN:
					return len == 4 ? (double)r.ReadSingle() : r.ReadDouble();
				case DateTimeN:
					if (len == 4) return Conv.FormatDate(new DateTime(1900, 1, 1).AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16()));
					int days = r.ReadInt32();
					return Conv.FormatDate(new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(r.ReadUInt32() * 10 / 3.0)));
				case Guid:
					return new System.Guid(r.ReadBytes(16)).ToString().ToUpperInvariant();
				default:
					bool positive = r.ReadByte() == 1;
					byte[] mag = new byte[16];
					r.Read(mag, 0, len - 1);
					// The decimal becomes a double here, so digits beyond double precision are
					// lost, whereas SQL Server keeps decimal values exact.
					return (double)new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), !positive, Scale);
			}
		}

		/// <summary>Writes a value (long, double, string, byte[] or null) as this type.</summary>
		public void WriteValue(BinaryWriter w, object v)
		{
			if (v is DBNull) v = null;
			if (IsString || IsBinary)
			{
				byte[] bytes = v == null ? null : IsBinary ? Conv.ToBytes(v) : (Type == VarChar || Type == Char ? Encoding.Latin1 : Encoding.Unicode).GetBytes(Conv.ToStr(v));
				if (MaxLength == 0xFFFF)
				{
					// PLP: total length, one chunk, terminator
					w.Write(bytes == null ? 0xFFFFFFFFFFFFFFFF : (ulong)bytes.Length);
					if (bytes == null) return;
					if (bytes.Length > 0)
					{
						w.Write(bytes.Length);
						w.Write(bytes);
					}
					w.Write(0);
					return;
				}
				if (bytes != null && bytes.Length > MaxLength) Array.Resize(ref bytes, MaxLength);
				w.Write((ushort)(bytes == null ? 0xFFFF : bytes.Length));
				if (bytes != null) w.Write(bytes);
				return;
			}
			if (v == null)
			{
				w.Write((byte)0);
				return;
			}
			switch (Type)
			{
				case IntN:
					long l = Conv.ToLong(v);
					w.Write((byte)MaxLength);
					if (MaxLength == 1) w.Write((byte)l);
					else if (MaxLength == 2) w.Write((short)l);
					else if (MaxLength == 4) w.Write((int)l);
					else w.Write(l);
					return;
				case BitN:
					w.Write((byte)1);
					w.Write((byte)(Conv.ToLong(v) != 0 ? 1 : 0));
					return;
				case FloatN:
					w.Write((byte)MaxLength);
					if (MaxLength == 4) w.Write((float)Conv.ToDouble(v));
					else w.Write(Conv.ToDouble(v));
					return;
				case DateTimeN:
					DateTime dt = Conv.ToDate(v);
					int days = (int)Math.Floor((dt - new DateTime(1900, 1, 1)).TotalDays);
					w.Write((byte)8);
					w.Write(days);
					w.Write((uint)Math.Round((dt - new DateTime(1900, 1, 1).AddDays(days)).TotalMilliseconds * 0.3));
					return;
				case Guid:
					w.Write((byte)16);
					w.Write(Conv.ToGuid(v).ToByteArray());
					return;
				default:
					decimal dec = Math.Round((decimal)Conv.ToDouble(v), Scale);
					decimal scaled = Math.Abs(dec);
					for (int i = 0; i < Scale; i++) scaled *= 10;
					int[] bits = decimal.GetBits(decimal.Truncate(scaled));
					w.Write((byte)17);
					w.Write((byte)(dec < 0 ? 0 : 1));
					w.Write(bits[0]);
					w.Write(bits[1]);
					w.Write(bits[2]);
					w.Write(0);
					return;
			}
		}
	}

	/// <summary>
	/// Builds the token stream of one reply.
	/// </summary>
	public class TokenWriter
	{
		public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
		public const byte TokDone = 0xFD, TokDoneProc = 0xFE, TokDoneInProc = 0xFF;

		private MemoryStream _ms = new MemoryStream();
		public BinaryWriter W;

		public TokenWriter()
		{
			W = new BinaryWriter(_ms);
		}

		public byte[] ToArray()
		{
			W.Flush();
			return _ms.ToArray();
		}

		public void BVarChar(string s)
		{
			W.Write((byte)(s ?? "").Length);
			W.Write(Encoding.Unicode.GetBytes(s ?? ""));
		}

		/// <summary>A token with a 2-byte length before its body.</summary>
		private void Token(byte token, TokenWriter body)
		{
			byte[] b = body.ToArray();
			W.Write(token);
			W.Write((ushort)b.Length);
			W.Write(b);
		}

		/// <summary>DONE, DONEPROC or DONEINPROC; command is 0xC1 SELECT, 0xC3 INSERT, 0xC4 DELETE, 0xC5 UPDATE.</summary>
		public void Done(byte token, ushort status, ushort command, long count)
		{
			W.Write(token);
			W.Write(status);
			W.Write(command);
			W.Write(count);
		}

		public void Error(SqlError e, string server)
		{
			TokenWriter body = new TokenWriter();
			body.W.Write(e.Number);
			body.W.Write((byte)1);
			body.W.Write(e.Class);
			body.W.Write((ushort)e.Message.Length);
			body.W.Write(Encoding.Unicode.GetBytes(e.Message));
			body.BVarChar(server);
			body.BVarChar(e.Procedure);
			// Both the state written above and this line number are fixed at 1 here, whereas SQL
			// Server reports the error's own state and the batch line it came from.
			body.W.Write(1);
			Token(0xAA, body);
		}

		public void EnvChange(byte type, string newValue, string oldValue)
		{
			TokenWriter body = new TokenWriter();
			body.W.Write(type);
			body.BVarChar(newValue);
			body.BVarChar(oldValue);
			Token(0xE3, body);
		}

		public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
		{
			TokenWriter body = new TokenWriter();
			body.W.Write(type);
			body.W.Write((byte)newValue.Length);
			body.W.Write(newValue);
			body.W.Write((byte)oldValue.Length);
			body.W.Write(oldValue);
			Token(0xE3, body);
		}

		public void LoginAck()
		{
			TokenWriter body = new TokenWriter();
			body.W.Write(new byte[] { 1, 0x74, 0, 0, 4 });
			body.BVarChar("Microsoft SQL Server");
			body.W.Write(new byte[] { 11, 0, 0x0B, 0xB8 });
			Token(0xAD, body);
		}

		public void ColMetadata(List<Column> cols)
		{
			W.Write((byte)0x81);
			W.Write((ushort)cols.Count);
			foreach (Column c in cols)
			{
				W.Write(0);
				W.Write((ushort)0x09);
				c.Type.Write(W);
				BVarChar(c.Name);
			}
		}

		/// <summary>A ROW; a value that does not convert to its column's type goes as NULL.</summary>
		public void Row(List<Column> cols, object[] values)
		{
			W.Write((byte)0xD1);
			for (int i = 0; i < cols.Count; i++)
			{
				TokenWriter value = new TokenWriter();
				try
				{
					cols[i].Type.WriteValue(value.W, values[i]);
				}
				catch (Exception)
				{
					value = new TokenWriter();
					cols[i].Type.WriteValue(value.W, null);
				}
				W.Write(value.ToArray());
			}
		}

		public void ReturnStatus(int status)
		{
			W.Write((byte)0x79);
			W.Write(status);
		}

		public void ReturnValue(int ordinal, string name, TdsType type, object value)
		{
			W.Write((byte)0xAC);
			W.Write((ushort)ordinal);
			BVarChar(name);
			W.Write((byte)1);
			W.Write(0);
			W.Write((ushort)0x09);
			type.Write(W);
			type.WriteValue(W, value);
		}
	}

	public class Column
	{
		public string Name;
		public TdsType Type;
	}

	/// <summary>
	/// An error that goes back to the client as an ERROR token (and so a SqlException).
	/// </summary>
	public class SqlError : Exception
	{
		public int Number;
		public byte Class = 16;
		public string Procedure = "";

		public SqlError(int number, string message) : base(message)
		{
			Number = number;
		}
	}

	/// <summary>
	/// Conversions between the values SQLite keeps (long, double, string, byte[]) and T-SQL types.
	/// Dates are kept as text "yyyy-MM-dd HH:mm:ss.fff".
	/// </summary>
	public static class Conv
	{
		public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		private static readonly string[] DateFormats = new string[] { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd" };

		public static string FormatDate(DateTime d)
		{
			return d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
		}

		public static bool TryDate(object v, out DateTime d)
		{
			d = DateTime.MinValue;
			if (v == null || v is DBNull || v is byte[]) return false;
			if (v is long || v is double)
			{
				d = new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v, Inv));
				return true;
			}
			string s = ToStr(v).Trim();
			return DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.None, out d) || (s.Length >= 6 && DateTime.TryParse(s, Inv, DateTimeStyles.None, out d));
		}

		public static DateTime ToDate(object v)
		{
			DateTime d;
			if (!TryDate(v, out d)) throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
			return d;
		}

		public static long ToLong(object v)
		{
			if (v is long) return (long)v;
			if (v is double) return (long)(double)v;
			long l;
			if (long.TryParse(ToStr(v).Trim(), NumberStyles.Integer, Inv, out l)) return l;
			double d;
			// A string such as "2.7" becomes 2 here, whereas SQL Server rejects it as an int with
			// error 245.
			if (double.TryParse(ToStr(v).Trim(), NumberStyles.Float, Inv, out d)) return (long)d;
			throw new SqlError(245, "Conversion failed when converting the varchar value '" + ToStr(v) + "' to data type int.");
		}

		public static double ToDouble(object v)
		{
			if (v is long) return (long)v;
			if (v is double) return (double)v;
			double d;
			if (double.TryParse(ToStr(v).Trim(), NumberStyles.Float, Inv, out d)) return d;
			throw new SqlError(8114, "Error converting data type varchar to numeric.");
		}

		public static string ToStr(object v)
		{
			if (v == null || v is DBNull) return null;
			if (v is double) return ((double)v).ToString("R", Inv);
			if (v is byte[]) return "0x" + Convert.ToHexString((byte[])v);
			return Convert.ToString(v, Inv);
		}

		public static byte[] ToBytes(object v)
		{
			if (v is byte[]) return (byte[])v;
			if (v is long) return BitConverter.GetBytes((long)v);
			return Encoding.UTF8.GetBytes(ToStr(v));
		}

		public static Guid ToGuid(object v)
		{
			byte[] b = v as byte[];
			return b != null && b.Length == 16 ? new Guid(b) : Guid.Parse(ToStr(v));
		}

		/// <summary>A value as a column, variable or CONVERT of the T-SQL type holds it (style as CONVERT's).</summary>
		public static object Coerce(object v, string sqlType, int style)
		{
			if (v == null || v is DBNull) return null;
			string t = (sqlType ?? "").ToLowerInvariant();
			int len = -1;
			if (t.IndexOf('(') >= 0)
			{
				int.TryParse(t.Substring(t.IndexOf('(') + 1).TrimEnd(')').Split(',')[0], out len);
				t = t.Substring(0, t.IndexOf('(')).Trim();
			}
			switch (t)
			{
				// There is no range check here, so 300 as tinyint or 3000000000 as int comes back
				// as it is, whereas SQL Server raises an arithmetic overflow error.
				case "int": case "integer": case "bigint": case "smallint": case "tinyint": return ToLong(v);
				case "bit": return ToLong(v) != 0 ? 1L : 0L;
				// Decimal, numeric and money values are not rounded to their declared scale here,
				// unlike SQL Server, where CAST(1.239 AS decimal(10,2)) gives 1.24.
				case "float": case "real": case "decimal": case "numeric": case "money": case "smallmoney": return ToDouble(v);
				// A date keeps a 00:00:00.000 time in its text here, whereas a SQL Server date
				// value has no time part.
				case "datetime": case "smalldatetime": case "date": case "datetime2": return FormatDate(t == "date" ? ToDate(v).Date : ToDate(v));
				case "uniqueidentifier": return ToGuid(v).ToString().ToUpperInvariant();
				case "binary": case "varbinary": case "image": return ToBytes(v);
				case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname":
					string s = ToStr(v);
					DateTime d;
					string format = style == 112 ? "yyyyMMdd" : style == 120 || style == 20 ? "yyyy-MM-dd HH:mm:ss" : style == 121 || style == 21 ? "yyyy-MM-dd HH:mm:ss.fff"
						: style == 23 ? "yyyy-MM-dd" : style == 126 ? "yyyy-MM-ddTHH:mm:ss.fff" : style == 108 ? "HH:mm:ss" : style == 103 ? "dd/MM/yyyy" : null;
					if (format != null && v is string && TryDate(v, out d)) s = d.ToString(format, Inv);
					return len > 0 && s.Length > len ? s.Substring(0, len) : s;
			}
			return v;
		}
	}
}
