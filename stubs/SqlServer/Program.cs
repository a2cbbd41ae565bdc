// Stands in for Microsoft SQL Server: listens on 127.0.0.1, speaks TDS 7.4 to Mono's System.Data.SqlClient
// and keeps the data (and the text of stored procedures) in a SQLite file.
// Usage: dotnet SqlServer.dll [port (14330)] [database file (./imagevault.db)]
// Connection string: Data Source=127.0.0.1,14330;Initial Catalog=ImageVault;User ID=sa;Password=x
// (the port must be given; any user and password are let in; Integrated Security is not possible on Mono).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
	public class Program
	{
		public static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
			string file = args.Length > 1 ? args[1] : "imagevault.db";
			Database.Init(file);
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("SqlServer stand-in listening on 127.0.0.1:" + port + ", data in " + Path.GetFullPath(file));
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				client.NoDelay = true;
				Thread thread = new Thread(new Connection(client).Run);
				thread.IsBackground = true;
				thread.Start();
			}
		}
	}

	/// <summary>
	/// One client: reads its requests and answers them in order.
	/// </summary>
	public class Connection
	{
		private const string ServerName = "127.0.0.1";
		private TcpClient _client;
		private TdsStream _tds;
		private Session _session;

		public Connection(TcpClient client)
		{
			_client = client;
			_tds = new TdsStream(client.GetStream());
		}

		public void Run()
		{
			try
			{
				byte[] data;
				for (int type; (type = _tds.ReadMessage(out data)) >= 0; )
				{
					TokenWriter tw = new TokenWriter();
					if (type == TdsStream.PreLogin)
					{
						_tds.Send(TdsStream.Reply, PreLoginReply);
						continue;
					}
					if (_tds.ResetRequested && _session != null)
					{
						// a pooled connection is used again: an open transaction is rolled back
						_session.Out = null;
						_session.Rollback(true);
						_session.NoCount = false;
						tw.EnvChange(18, new byte[0], new byte[0]);
					}
					if (type == TdsStream.Login7) Login(data, tw);
					else if (type == TdsStream.SqlBatch) Batch(data, tw);
					else if (type == TdsStream.Rpc) Rpc(data, tw);
					else if (type == TdsStream.TransactionManager) TransactionRequest(data, tw);
					else if (type == TdsStream.Attention) tw.Done(TokenWriter.TokDone, TokenWriter.DoneAttention, 0, 0);
					else break;
					_tds.Send(TdsStream.Reply, tw.ToArray());
				}
			}
			catch (Exception e)
			{
				if (!(e is IOException)) Console.Error.WriteLine("connection closed: " + e);
			}
			finally
			{
				// closing the SQLite connection rolls back a transaction left open
				if (_session != null) _session.Conn.Dispose();
				_client.Close();
			}
		}

		/// <summary>PRELOGIN answer: VERSION 11.0.3000, ENCRYPTION not supported, INSTOPT 0, THREADID empty, MARS off.</summary>
		private static readonly byte[] PreLoginReply = new byte[] {
			0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF,
			11, 0, 0x0B, 0xB8, 0, 0, 2, 0, 0 };

		/// <summary>LOGIN7: any user and password are let in; the answer names the database asked for.</summary>
		private void Login(byte[] data, TokenWriter tw)
		{
			int dbOffset = BitConverter.ToUInt16(data, 68), dbLength = BitConverter.ToUInt16(data, 70);
			_session = new Session(Database.Open());
			tw.LoginAck();
			tw.EnvChange(1, dbLength > 0 ? Encoding.Unicode.GetString(data, dbOffset, dbLength * 2) : "master", "master");
			tw.EnvChange(7, TdsType.Collation, new byte[0]);
			tw.EnvChange(4, _tds.PacketSize.ToString(), _tds.PacketSize.ToString());
			tw.Done(TokenWriter.TokDone, 0, 0, 0);
		}

		/// <summary>Where a request's data starts after its ALL_HEADERS.</summary>
		private static int SkipHeaders(byte[] data)
		{
			int total = BitConverter.ToInt32(data, 0);
			return total >= 4 && total <= data.Length ? total : 0;
		}

		private void Begin(TokenWriter tw)
		{
			_session.Out = tw;
			_session.Depth = 0;
			_session.CheckSchema();
		}

		private void Fail(Exception e, TokenWriter tw, byte done, ushort more, string sql)
		{
			SqlError se = e as SqlError ?? (e is SqliteException ? Session.Map((SqliteException)e) : new SqlError(50000, e.Message));
			Console.Error.WriteLine("error " + se.Number + ": " + se.Message + " in: " + (sql.Length > 300 ? sql.Substring(0, 300) : sql));
			tw.Error(se, ServerName);
			tw.Done(done, (ushort)(TokenWriter.DoneError | more), 0, 0);
		}

		private void Batch(byte[] data, TokenWriter tw)
		{
			int start = SkipHeaders(data);
			string sql = Encoding.Unicode.GetString(data, start, data.Length - start);
			try
			{
				Begin(tw);
				_session.RunBatch(sql, new Scope(_session));
				tw.Done(TokenWriter.TokDone, 0, 0, 0);
			}
			catch (Exception e)
			{
				Fail(e, tw, TokenWriter.TokDone, 0, sql);
			}
		}

		/// <summary>RPC: one or more procedure calls (sp_executesql comes as procedure id 10) with their parameters.</summary>
		private void Rpc(byte[] data, TokenWriter tw)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(data));
			r.BaseStream.Position = SkipHeaders(data);
			while (r.BaseStream.Position < data.Length)
			{
				int nameLength = r.ReadUInt16();
				string name = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "sp_unknown") : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
				r.ReadUInt16();
				List<Arg> args = new List<Arg>();
				string error = null;
				while (r.BaseStream.Position < data.Length)
				{
					byte next = data[r.BaseStream.Position];
					if (next == 0xFF || next == 0x80 || next == 0xFE)
					{
						r.ReadByte();
						break;
					}
					Arg a = new Arg();
					a.Ordinal = args.Count;
					a.Name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
					if (a.Name.Length == 0) a.Name = null;
					byte status = r.ReadByte();
					a.Output = (status & 1) != 0;
					a.Supplied = (status & 2) == 0;
					args.Add(a);
					try
					{
						a.WireType = TdsType.Read(r);
						a.Value = a.WireType.ReadValue(r);
					}
					catch (SqlError e)
					{
						error = e.Message;
						r.BaseStream.Position = data.Length;
					}
				}
				ushort more = (ushort)(r.BaseStream.Position < data.Length ? TokenWriter.DoneMore : 0);
				try
				{
					if (error != null) throw new SqlError(8009, error);
					Begin(tw);
					tw.ReturnStatus(_session.CallProc(name, args));
					foreach (Arg a in args)
						if (a.Output) tw.ReturnValue(a.Ordinal, a.Name ?? "", a.WireType, a.Value);
					tw.Done(TokenWriter.TokDoneProc, more, 0, 0);
				}
				catch (Exception e)
				{
					Fail(e, tw, TokenWriter.TokDoneProc, more, name + " " + (args.Count > 0 && name == "sp_executesql" ? Conv.ToStr(args[0].Value) : ""));
				}
			}
		}

		/// <summary>Transaction manager request: 5 begin, 7 commit, 8 rollback (as SqlConnection.BeginTransaction sends them).</summary>
		private void TransactionRequest(byte[] data, TokenWriter tw)
		{
			int request = BitConverter.ToUInt16(data, SkipHeaders(data));
			try
			{
				Begin(tw);
				if (request == 5)
					_session.Begin();
				else if (request == 7)
				{
					_session.TranCount = Math.Min(_session.TranCount, 1);
					_session.Commit();
				}
				else if (request == 8)
					_session.Rollback(false);
				tw.Done(TokenWriter.TokDone, 0, 0, 0);
			}
			catch (Exception e)
			{
				Fail(e, tw, TokenWriter.TokDone, 0, "transaction request " + request);
			}
		}
	}
}
