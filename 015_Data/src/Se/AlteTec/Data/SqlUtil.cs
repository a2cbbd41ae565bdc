/*
 * Gives one row-reading API over two sources: a forward-only IDataReader, or a DataSet filled up
 * front in cached mode. Each typed getter dispatches on whichever source is set. In cached mode,
 * Read and NextResult move _position and _dataTablePosition over the filled tables, and values are
 * converted by parsing the cell's ToString text. Static helpers escape SQL literals, run scalar
 * and non-query commands that open and close their connection, and run installation scripts. For
 * those, .sql files are split into pre, main and post sections, gathered from a folder tree, and
 * executed as GO-separated batches, with retries for batches that fail because of their order.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;

namespace Se.AlteTec.Data
{
	public class SqlUtil : IDisposable
	{

		/// <summary>
		/// These marker lines delimit the pre- and post-installation sections of a script file; the
		/// text outside both sections becomes the main part.
		/// </summary>
		private const string SQLSCRIPT_PRE_BEGIN="--BEGIN PreInstallation";
		private const string SQLSCRIPT_PRE_END="--END PreInstallation";
		private const string SQLSCRIPT_POST_BEGIN="--BEGIN PostInstallation";
		private const string SQLSCRIPT_POST_END="--END PostInstallation";
		
		/// <summary>
		/// Set in reader mode and null in cached mode; getters test it first, so it takes priority.
		/// </summary>
		private IDataReader _reader=null;
		/// <summary>
		/// Set only when ConnectReader opened the connection itself, so Close never closes a
		/// connection the caller opened.
		/// </summary>
		private IDbConnection _con=null;
		private DataSet _dataSet=null;
		private DataTable _dataTable=null;
		/// <summary>
		/// Index of _dataTable within _dataSet, advanced by NextResult.
		/// </summary>
		private int _dataTablePosition=0;
		/// <summary>
		/// Current row in cached mode; -1 means before the first row, so Read must succeed before
		/// any getter is used.
		/// </summary>
		private int _position=-1;
		public int Count 
		{
			get 
			{
				// Reader mode cannot report a row count without consuming the rows.
				if ( _dataTable==null) throw new ArgumentException("Can't calculate Count on non cached SqlUtils");
				return _dataTable.Rows.Count;
			}
		}

		public SqlUtil( IDataReader reader ) 
		{
			_reader = reader;
		}
		public SqlUtil(IDbCommand cmd) 
		{
			ConnectReader(cmd);
		}
		public SqlUtil(SqlCommand cmd, bool cached) 
		{
			// Cached mode loads every result set into memory through the adapter; otherwise a live
			// reader is opened on the command.
			if ( cached ) FillCachedDataTable(new SqlDataAdapter(cmd));
			else ConnectReader(cmd);
		}

		public SqlUtil(OleDbCommand cmd, bool cached) 
		{
			if ( cached ) FillCachedDataTable(new OleDbDataAdapter(cmd));
			else ConnectReader(cmd);
		}

		public SqlUtil( string query, SqlConnection con, bool cached )  : this( new SqlCommand( query, con ), cached )
		{

		}
		public SqlUtil( string query, OleDbConnection con, bool cached ) : this( new OleDbCommand( query, con ), cached )
		{

		}

		private void ConnectReader( IDbCommand cmd ) 
		{
			// An already open connection is used but not recorded, so its lifetime stays with the
			// caller.
			if ( cmd.Connection.State != ConnectionState.Open ) 
			{
				cmd.Connection.Open();	
				_con = cmd.Connection;
			}

			_reader = cmd.ExecuteReader();
			
		}

		private void FillCachedDataTable(IDataAdapter adapter) 
		{
			_dataSet = new DataSet();
			adapter.Fill(_dataSet);
			// A command that returns no result set still gets an empty table, so Count returns 0
			// and Read returns false instead of failing.
			if ( _dataSet.Tables.Count==0 ) 
			{
				_dataTable = new DataTable();
				_dataSet.Tables.Add(_dataTable);
			}
			_dataTable = _dataSet.Tables[0];
		}

		public bool Read() 
		{
			if ( _reader != null )  return _reader.Read();
			else if ( _dataSet != null ) 
			{
				_position ++;
				// With 3 rows, successive calls move _position to 0, 1, 2 and then 3 and return
				// true, true, true, false; Reset sets it back to -1.
				return _position >= 0 && _position < _dataTable.Rows.Count;
			}
			else return false;
		}

		public void Dispose() { Close(); }

		public void Close() 
		{
			if ( _reader != null ) _reader.Close();
			if ( _con != null && _con.State == ConnectionState.Open ) _con.Close();
			// Clearing the cached data makes Read return false from then on in cached mode.
			_dataTable = null;
			_dataSet = null;
			_position = -1;
		}

		public bool NextResult() 
		{
			// Reader mode delegates to the reader; cached mode switches _dataTable to the next
			// filled table and rewinds the row position.
			if ( _reader != null ) return _reader.NextResult();
			else if ( _dataSet != null ) 
			{
				_dataTablePosition ++;
				if ( _dataTablePosition < _dataSet.Tables.Count ) 
				{
					_dataTable = _dataSet.Tables[_dataTablePosition];
					_position = -1;
					return true;
				} 
			}
			return false;
		}

		public void Reset() 
		{
			if ( _dataSet != null ) _position = -1;
		}

		/// <summary>
		/// In cached mode an unknown column gives -1 rather than an exception, so the error shows
		/// up only when a getter indexes the row.
		/// </summary>
		public int GetOrdinal( string columnName ) 
		{
			if ( _reader != null ) return _reader.GetOrdinal( columnName );
			else if ( _dataTable != null ) return _dataTable.Columns.IndexOf( columnName );
			else throw new ArgumentException( "Can't perform action on an uninitialized SqlUtil!" );
		}
	
		/// <summary>
		/// Cached mode reads the row at _position, which a successful Read must have set.
		/// </summary>
		public bool IsDBNull( int i ) 
		{
			if ( _reader != null ) return _reader.IsDBNull( i );
			else if ( _dataTable != null ) return _dataTable.Rows[_position].IsNull( i );
			else throw new ArgumentException( "Can't perform action on an uninitialized SqlUtil!" );
		}

		public bool IsDBNull( string columnName ) 
		{
			return this.IsDBNull( GetOrdinal( columnName ) );
		}


		/// <summary>
		/// Cached mode returns the cell's text form for any column type, while the reader path
		/// needs a string column.
		/// </summary>
		public string GetString( int i ) 
		{
			if ( _reader != null ) return _reader.GetString( i );
			else if ( _dataTable != null ) return _dataTable.Rows[ _position ] [ i ].ToString();
			else throw new ArgumentException( "Can't perform action on an uninitialized SqlUtil!" );
		}

		public string GetString( int i, string valueIfNull ) 
		{
			if ( this.IsDBNull(i) ) return valueIfNull;
			return GetString(i);
		}

		/// <summary>
		/// Unlike the ordinal overload, a DB null here yields null instead of going to the source.
		/// </summary>
		public string GetString( string columnName ) 
		{
			int i=GetOrdinal( columnName );
			if ( this.IsDBNull(i) ) return null;
			return GetString(i);
		}

		/// <summary>
		/// Cached values are converted through their text, e.g. a cell holding 42 becomes "42" and
		/// then 42; non-numeric or out-of-range text throws.
		/// </summary>
		public byte GetByte( int i ) 
		{
			if ( _reader != null ) return _reader.GetByte( i );
			else if ( _dataTable != null ) return byte.Parse( _dataTable.Rows[ _position ] [ i ].ToString() );
			else throw new ArgumentException( "Can't perform action on an uninitialized SqlUtil!" );
		}

		public byte GetByte( int i, byte valueIfNull ) 
		{
			if ( this.IsDBNull(i) ) return valueIfNull;
			return GetByte(i);
		}

		/// <summary>
		/// There is no null check here, so a DB null column goes straight to the source; use the
		/// valueIfNull overload for nullable columns.
		/// </summary>
		public byte GetByte( string columnName ) 
		{
			int i=GetOrdinal( columnName );
			return GetByte(i);
		}

		public byte GetByte( string columnName, byte valueIfNull ) 
		{
			int i=GetOrdinal( columnName );
			return GetByte(i, valueIfNull );
		}

		public byte GetTinyInt( int i ) { return GetByte(i); }
		public byte GetTinyInt( int i, byte valueIfNull ) { return GetByte(i,valueIfNull); }
		public byte GetTinyInt( string columnName ) { return GetByte(columnName); }
		public byte GetTinyInt( string columnName, byte valueIfNull ) { return GetByte(columnName,valueIfNull); }

		public short GetInt16( int i ) 
		{
			if ( _reader != null ) return _reader.GetInt16( i );
			else if ( _dataTable != null ) return Int16.Parse( _dataTable.Rows[ _position ] [ i ].ToString() );
			else throw new ArgumentException( "Can't perform action on an uninitialized SqlUtil!" );
		}

		public short GetInt16( int i, short valueIfNull ) 
		{
			if ( this.IsDBNull(i) ) return valueIfNull;
			return GetInt16(i);
		}
		public short GetInt16( string columnName ) 
		{
			int i=GetOrdinal( columnName );
			return GetInt16(i);
		}

		public short GetInt16( string columnName, short valueIfNull ) 
		{
			int i=GetOrdinal( columnName );
			return GetInt16(i, valueIfNull );
		}

		public int GetInt( int i ) { return GetInt32( i ); }
		public int GetInt( int i, int valueIfNull ) { return GetInt32( i, valueIfNull ); }
		public int GetInt( string columnName, int valueIfNull ) { return GetInt32( columnName, valueIfNull ); }
		public int GetInt( string columnName ) { return GetInt32( columnName ); }

		public short GetShort( int i ) { return GetInt16( i ); }
		public short GetShort( string columnName, short valueIfNull ) { return GetInt16( columnName, valueIfNull ); }
		public short GetShort( int i, short valueIfNull ) { return GetInt16( i, valueIfNull ); }
		public short GetShort( string columnName ) { return GetInt16( columnName ); }


		public int GetInt32( int i ) 
		{
			if ( _reader != null ) return _reader.GetInt32( i );
			else if ( _dataTable != null ) return int.Parse( _dataTable.Rows[ _position ] [ i ].ToString() );
			else throw new ArgumentException( "Can't perform action on an uninitialized SqlUtil!" );
		}
		public int GetInt32( int i, int valueIfNull ) 
		{
			if ( this.IsDBNull(i) ) return valueIfNull;
			return GetInt32(i);
		}
		public int GetInt32( string columnName ) 
		{
			int i=GetOrdinal( columnName );
			return GetInt32(i);
		}

		public int GetInt32( string columnName, int valueIfNull ) 
		{
			int i=GetOrdinal( columnName );
			return GetInt32(i, valueIfNull );
		}

		public long GetInt64( int i ) 
		{
			if ( _reader != null ) return _reader.GetInt64( i );
			else if ( _dataTable != null ) return long.Parse( _dataTable.Rows[ _position ] [ i ].ToString() );
			else throw new ArgumentException( "Can't perform action on an uninitialized SqlUtil!" );
		}

		public long GetInt64( string columnName ) 
		{
			int i=GetOrdinal( columnName );
			return GetInt64(i);
		}

		
		/// <summary>
		/// Builds the nullable long variants from IsDBNull plus GetInt64.
		/// </summary>
		public long GetLong( int i, long valueIfNull ) 
		{ 
			return this.IsDBNull( i ) ? valueIfNull : GetInt64( i );
		}
		public long GetLong( int i ) { return GetInt64( i ); }
		public long GetLong( string columnName, long valueIfNull ) 
		{ 
			int i = this.GetOrdinal( columnName );
			return this.GetLong( i, valueIfNull );
		}
		public long GetLong( string columnName ) 
		{ 
			int i = this.GetOrdinal( columnName );
			return this.GetLong( i );
		}


		/// <summary>
		/// In cached mode the cell text must parse as a boolean, such as the True or False that a
		/// boolean cell's ToString gives.
		/// </summary>
		public bool GetBit( int i ) 
		{
			if ( _reader != null ) return _reader.GetBoolean( i );
			else if ( _dataTable != null ) return bool.Parse( _dataTable.Rows[ _position ] [ i ].ToString() );
			else throw new ArgumentException( "Can't perform action on an uninitialized SqlUtil!" );
		}

	
		public bool GetBit( string columnName ) 
		{
			int i=GetOrdinal( columnName );
			return GetBit(i);
		}

		/// <summary>
		/// Cached dates are parsed from their text with DateTime.Parse under the current culture.
		/// </summary>
		public DateTime GetDateTime( int i ) 
		{
			if ( _reader != null ) return _reader.GetDateTime( i );
			else if ( _dataTable != null ) return DateTime.Parse( _dataTable.Rows[ _position ] [ i ].ToString() );
			else throw new ArgumentException( "Can't perform action on an uninitialized SqlUtil!" );
		}

	
		public DateTime GetDateTime( string columnName ) 
		{
			int i=GetOrdinal( columnName );
			return GetDateTime(i);
		}
	
		public decimal GetDecimal( int i ) 
		{
			if ( _reader != null ) return _reader.GetDecimal( i );
			else if ( _dataTable != null ) return decimal.Parse( _dataTable.Rows[ _position ] [ i ].ToString() );
			else throw new ArgumentException( "Can't perform action on an uninitialized SqlUtil!" );
		}

	
		public decimal GetDecimal( string columnName ) 
		{
			int i=GetOrdinal( columnName );
			return GetDecimal(i);
		}

		/// <summary>
		/// A DB null maps to the parameterless NullableDateTime constructor, and any other value to
		/// the constructor that takes the date.
		/// </summary>
		public NullableDateTime GetNullableDateTime( int i ) 
		{
			if ( this.IsDBNull(i) ) return new NullableDateTime();
			else return new NullableDateTime( GetDateTime( i ) );
		}

		public NullableDateTime GetNullableDateTime( string columnName ) 
		{
			int i=GetOrdinal( columnName );
			return GetNullableDateTime(i);
		}
	

		/// <summary>
		/// Doubles each single quote so the text can sit inside a quoted SQL literal, e.g. it's
		/// becomes it''s; null is returned as null.
		/// </summary>
		public static string SqlEncode( string text ) 
		{
			if ( text==null ) return null;
			Regex re = new Regex("'",RegexOptions.IgnoreCase);
			return re.Replace( text, "''" );
		}

		/// <summary>
		/// Builds a SQL Server CONVERT expression: style 121 with yyyy-MM-dd HH:mm:ss.fff text
		/// keeps milliseconds, and style 112 with yyyyMMdd keeps only the date.
		/// </summary>
		public static string SqlEncodeDateTime( DateTime date, bool includeTime ) 
		{
			string encDate="";
			if  (includeTime) encDate = "CONVERT(datetime,'"+date.ToString("yyyy-MM-dd HH:mm:ss.fff")+"',121)";
			else encDate = "CONVERT(datetime,'"+date.ToString("yyyyMMdd")+"',112)";
			return encDate;
		}

		public static bool RunBatchScript( SqlConnection con, string batch, string sectionDescription ) 
		{

			// First, check for and remove comments:
			bool ret=false;
			// Block comments are stripped across lines first, so a GO inside one does not split a
			// batch.
			batch = Regex.Replace( batch, @"/\*.*?\*/", "", RegexOptions.Singleline );
			
			// Collapses runs of consecutive GO lines into one separator; \012 and \015 are line
			// feed and carriage return.
			batch = Regex.Replace( batch, @"[\012\015\s]+GO[\012\015\s]+(:?GO[\012\015\s]+)+", Environment.NewLine+"GO"+Environment.NewLine, RegexOptions.Singleline ); 
			// A GO counts as a separator only with whitespace or line breaks on both sides.
			string[] batches = Regex.Split( batch, @"[\012\015\s]+GO[\012\015\s]+" );
			// While this is true, failing batches are set aside and retried on the next pass, so a
			// batch that depends on a later one can succeed once that one has run.
			bool failPeek=true;
			try 
			{
				con.Open();
				do 
				{
					ArrayList failed=new ArrayList();
					for ( int i = 0; i < batches.Length; i++ ) 
					{
						string sql = batches[i].Trim();
						if ( sql.Length > 0 ) 
						{
							try 
							{
								SqlCommand cmd;
								cmd = new SqlCommand( batches[i], con );
								cmd.ExecuteNonQuery();
							} 
							catch ( SqlException e ) 
							{
								if ( failPeek ) failed.Add( batches[i] );
								else 
								{
									string msg=e.Message;
									throw new ApplicationException("Section: "+sectionDescription+Environment.NewLine+"Query:"+Environment.NewLine+sql+Environment.NewLine, e);
								}
							}
						}
					}
					// Example: with batches A, B, C where B needs C, only B fails in pass one, so
					// pass two reruns just [B]. If every batch in a pass fails, the same set runs
					// once more with failPeek off, and the first failure is thrown with its
					// section and query.
					if ( failed.Count == 0 ) 
					{
						break;
					}
					else if ( failed.Count == batches.Length ) failPeek=false;
					else batches = (string[])failed.ToArray( typeof( string ) );
				} while ( batches.Length > 0 );
				ret = true;
			} 
			catch ( Exception ex ) 
			{
				string msg=ex.Message; // Error in section
				throw ex;
			}
			finally 
			{
				// Closes the connection whatever happens, so each call needs a closed connection
				// and leaves it closed.
				if ( con.State == ConnectionState.Open ) con.Close();
			}
			return ret;
		}

		/// <summary>
		/// Returns true at once when the folder does not exist.
		/// </summary>
		public static bool RunInstallationScript( SqlConnection con, DirectoryInfo baseFolder ) 
		{
			bool ret=false;
			if (!baseFolder.Exists) return true;
			string pre="", main="", post="";

			// First main scripts:
			foreach ( FileInfo fi in baseFolder.GetFiles("*.sql") ) 
			{
				// Each file adds its three parts to the matching sections, and each part is
				// followed by a GO line so it runs as its own batch.
				StreamReader sr = fi.OpenText();			
				string script = sr.ReadToEnd();
				sr.Close();
				string atPre,atMain,atPost;
				SqlUtil.SplitSqlScriptIntoParts( script, out atPre, out atMain, out atPost );
				if ( atPre.Length > 0 ) pre += atPre + Environment.NewLine + "GO" + Environment.NewLine;
				if ( atMain.Length > 0 ) main += atMain + Environment.NewLine + "GO" + Environment.NewLine;
				if ( atPost.Length > 0 ) post += atPost + Environment.NewLine + "GO" + Environment.NewLine;
			}

			// Then procedures:
			DirectoryInfo procFolder = new DirectoryInfo( baseFolder.ToString() + "/procedures" );
			// Procedure files are appended to each section after the files of the base folder.
			if ( procFolder.Exists ) foreach ( FileInfo fi in procFolder.GetFiles("*.sql") ) 
			{
				StreamReader sr = fi.OpenText();			
				string script = sr.ReadToEnd();
				sr.Close();
				string atPre,atMain,atPost;
				SqlUtil.SplitSqlScriptIntoParts( script, out atPre, out atMain, out atPost );
				if ( atPre.Length > 0 ) pre += atPre + Environment.NewLine + "GO" + Environment.NewLine;
				if ( atMain.Length > 0 ) main += atMain + Environment.NewLine + "GO" + Environment.NewLine;
				if ( atPost.Length > 0 ) post += atPost + Environment.NewLine + "GO" + Environment.NewLine;
			}

			// And tables at last:
			DirectoryInfo tablesFolder = new DirectoryInfo( baseFolder.ToString() + "/tables" );
			if ( tablesFolder.Exists ) foreach ( FileInfo fi in tablesFolder.GetFiles("*.sql") ) 
			{
				StreamReader sr = fi.OpenText();			
				string script = sr.ReadToEnd();
				sr.Close();
				string atPre,atMain,atPost;
				SqlUtil.SplitSqlScriptIntoParts( script, out atPre, out atMain, out atPost );
				if ( atPre.Length > 0 ) pre += atPre + Environment.NewLine + "GO" + Environment.NewLine;
				// Table main parts are prepended, so tables are created before procedures and
				// other main scripts, and later table files end up ahead of earlier ones.
				if ( atMain.Length > 0 ) main = atMain + Environment.NewLine + "GO" + Environment.NewLine + main;
				if ( atPost.Length > 0 ) post += atPost + Environment.NewLine + "GO" + Environment.NewLine;
			}

			// Runs the sections in the order pre, main, post; RunBatchScript throws rather than
			// returning false on failure, and each call reopens the connection.
			if ( RunBatchScript( con, pre, "Pre installation" ) &&
				 RunBatchScript( con, main, "Main installation" ) && 
				 RunBatchScript( con, post, "Post installation" ) ) ret = true;
			return ret;
		}

		/// <summary>
		/// Takes the marker-delimited pre and post sections out through StringUtil.FindText and
		/// keeps the text it returns as the main script.
		/// </summary>
		private static void SplitSqlScriptIntoParts( string script, out string preScript, out string mainScript, out string postScript ) 
		{
			preScript = "";
			mainScript = "";
			postScript = "";
			script = StringUtil.FindText( script, SQLSCRIPT_PRE_BEGIN, SQLSCRIPT_PRE_END, true, out preScript );
			script = StringUtil.FindText( script, SQLSCRIPT_POST_BEGIN, SQLSCRIPT_POST_END, true, out postScript );
			mainScript = script;
		}

		public static int GetScalarIntValue( string sql, SqlConnection con ) 
		{
			SqlCommand cmd = new SqlCommand( sql, con );
			return SqlUtil.GetScalarIntValue( cmd );

		}

		/// <summary>
		/// Opens the command's connection, so the connection must be closed beforehand, and closes
		/// it again in the finally block. The scalar is converted through its text, e.g. a count of
		/// 7 becomes "7" and then 7.
		/// </summary>
		public static int GetScalarIntValue( SqlCommand cmd ) 
		{
			try {
				cmd.Connection.Open();
				object ret = cmd.ExecuteScalar();
				return Int32.Parse( ret.ToString() );
			} catch ( Exception e ) 
			{
				string s=e.Message;
				throw e;
			} finally 
			{
				cmd.Connection.Close();
			}
	
		}



		/// <summary>
		/// Returns the affected-row count reported by ExecuteNonQuery, under the same
		/// open-and-close rule.
		/// </summary>
		public static int ExecuteNonQuery( SqlCommand cmd ) 
		{
			try {
				cmd.Connection.Open();
				return cmd.ExecuteNonQuery();
			} catch ( Exception e ) 
			{
				string s=e.Message;
				throw e;
			} finally 
			{
				cmd.Connection.Close();
			}
		}


		public static SqlUtil ExecuteQuery( string query, string connectionString ) 
		{
			IDbConnection con;
			// A connection string that mentions sqloledb, in any case, selects the OLE DB
			// provider; any other string uses SqlClient.
			if ( connectionString.ToLower().IndexOf("sqloledb")>-1 ) 
				con = new OleDbConnection( connectionString );
			else con = new SqlConnection( connectionString );
			try 
			{
				con.Open();
				// Cached mode copies all rows into the DataSet before the finally block closes the
				// connection, so the returned SqlUtil can still be read.
				if (con is OleDbConnection) return new SqlUtil( query, (OleDbConnection)con, true );
				return new SqlUtil ( query, (SqlConnection)con, true );

			} finally 
			{
				con.Close();
			}
		}

	}
}
