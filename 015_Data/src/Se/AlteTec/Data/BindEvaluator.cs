/*
 * Resolves data-binding expressions against an object, either by rewriting a text template or by
 * walking a member path to a single value. The static Eval and GetValue each create a one-use
 * instance. Eval replaces each <%#...%> block in two regex passes. GetValue takes one method call,
 * indexer or property off the front of the path, stores its result in _value and resolves the rest
 * of the path against that result with a fresh instance. Match evaluators report problems by
 * returning bracketed message text: Eval puts that text into its output, and GetValue turns it
 * into an ApplicationException.
 */
using System;
using System.Text.RegularExpressions;
using System.Reflection;

namespace Se.AlteTec.Data
{
	public class BindEvaluator 
	{
		/// <summary>
		/// Holds the template text for Eval, or the member path for GetValue.
		/// </summary>
		private string _text;
		private object _dataObject;			
		/// <summary>
		/// Holds the result of the member resolved by the last successful GetValue evaluator; those
		/// evaluators return an empty string on success and leave the value here.
		/// </summary>
		private object _value;

		public BindEvaluator( string text, object dataObject )
		{
			_text = text;
			_dataObject = dataObject;
		}
		/// <summary>
		/// The cast routes the call to the object constructor instead of back to this one; the
		/// HashtableString test happens later, at lookup time.
		/// </summary>
		public BindEvaluator( string text, HashtableString dataObject ) : this( text, (object)dataObject)
		{

		}

		private string Eval ( )
		{
			string evalString = _text;
			// The indexer pass must run first, because the general pattern below would otherwise
			// take a Container.DataItem block as one property name. Group 1 holds the bracket
			// arguments and group 2 the optional member after the dot; the lazy quantifiers keep
			// each match inside one block.
			evalString = Regex.Replace(evalString, "<%#Container.DataItem\\[(.*?)\\]\\.?(.*?)%>", new MatchEvaluator( BindDataIndexerMatchEvaulator ));
			// Everything left between <%# and %> is treated as one property name, so a dotted path
			// in this pass is looked up as a single name.
			evalString = Regex.Replace(evalString, "<%#(.*?)%>", new MatchEvaluator( BindDataPropertyMatchEvaulator ));
		
			return evalString;
		
		}

		private object GetValue (  ) 
		{
			string member = _text;
			string errors;
			// Matches a method call at the front, e.g. Format("x", 3).Length gives group 1 Format,
			// group 2 the arguments and group 3 Length. The trailing .* lets the anchored match
			// cover the whole path, so success leaves an empty string, an unchanged string means
			// no match, and any other text is an error message.
			errors = Regex.Replace(member, "^([^\\.\\[\\(]+)\\(([^\\)]*)\\)\\.?(.*)", new MatchEvaluator(GetValueMethodMatchEvaulator) );
			if ( errors.Length == 0 ) return _value;
			if ( errors != member ) throw new System.ApplicationException(errors); 

			// Uses the same result protocol for a leading indexer such as ["key"].Name.
			errors = Regex.Replace(member, "^\\[([^\\]]*)\\]\\.?(.*)", new MatchEvaluator(GetValueIndexerMatchEvaulator) );
			if ( errors.Length == 0 ) return _value;
			if ( errors != member ) throw new System.ApplicationException(errors); 

			// Falls back to a plain property name; any text left over here, including a path no
			// pattern matched, is thrown as the error.
			member = Regex.Replace(member, "^([^\\.\\[]+)\\.?(.*)", new MatchEvaluator(GetValuePropertyMatchEvaulator) );
			if ( member.Length > 0 ) throw new System.ApplicationException(member); 		

			return _value;

		}

		/// <summary>
		/// Parses the comma-separated indexer arguments: a double-quoted item becomes a string
		/// without its quotes, and anything else goes through Int32.Parse, so ["Name", 2] yields
		/// types String, Int32. A parse failure or an empty item returns the error text.
		/// </summary>
		private string GetValueIndexerMatchEvaulator( Match m ) 
		{
			string indexerName="Item";
			System.Type[] types = null;
			object[] args = null;
			try
			{
				string argValues = m.Groups[1].Value;
				string[] argArray = argValues.Split(new char[]{','});
				types = new Type[argArray.Length];
				args = new object[argArray.Length];
				for ( int i = 0; i < argArray.Length; i++ ) 
				{
					string argText = argArray[i].Trim();
					if ( argText[0]=='"' && argText[argText.Length-1]=='"' ) 
					{
						types[i] = typeof(System.String);
						args[i] = argText.Substring(1,argText.Length-2);
					} else {
						types[i] = typeof(System.Int32);
						args[i] = Int32.Parse(argText);
					}
				}
			} catch ( System.Exception ) {
				return "[BindIndexerString:error in indexer call]";
			}

			if ( this._dataObject==null ) return "[BindDataString:No Data Bound]";
			Type t = _dataObject.GetType(); 
			PropertyInfo[] pInfos = t.GetProperties();
			PropertyInfo indexer = null;
			// Only properties named Item whose index parameter types equal the parsed types
			// exactly qualify, so an Int64 indexer never matches a numeric argument. A second
			// qualifying property returns a multiple-match message that lists the argument types.
			foreach (PropertyInfo p in pInfos ) if ( p.Name == indexerName ) 
			{
				bool match = true;
				ParameterInfo[] pis = p.GetIndexParameters();
				if ( pis.Length == types.Length ) 
				{
					for ( int i = 0; i < pis.Length; i++ ) if ( pis[i].ParameterType != types[i] ) 
					{
						match = false;
						break;
					}
					if ( match ) 
					{
						if ( indexer != null ) 
						{
							string argTypes = "";
							for ( int i = 0;  i < types.Length; i++ ) 
							{
								if ( i > 0 ) argTypes+=",";
								argTypes += types[i].Name;
							}
							return "[BindDataString:Multiple matches for indexer["+argTypes+"]]";
						}
						indexer = p;
					}
				}
			}
			if ( indexer == null ) return "[BindDataString:Indexer not found]";						
			if ( !indexer.CanRead ) return "[BindDataString:Can't read from Indexer, not gettable!]";						

			_value = indexer.GetValue( _dataObject, args );
			// A null result ends the path here, so GetValue returns null.
			if ( _value == null ) return ""; 

			string restMember = m.Groups[2].Value;
			// Resolves the rest of the path against the indexer result with a fresh evaluator.
			if ( restMember != null && restMember.Length > 0 ) _value = GetValue( restMember, _value );
			return "";
		}

		private string GetValueMethodMatchEvaulator( Match m ) 
		{
			string methodName=m.Groups[1].Value;
			System.Type[] types = null;
			object[] args = null;
			try
			{
				string argValues = m.Groups[2].Value;
				// A blank argument list gives zero-length arrays, so parameterless overloads can
				// match; splitting it would give one empty item instead.
				string[] argArray = argValues.Trim().Length == 0 ? new string[0] : argValues.Split(new char[]{','});
				types = new Type[argArray.Length];
				args = new object[argArray.Length];
				for ( int i = 0; i < argArray.Length; i++ ) 
				{
					string argText = argArray[i].Trim();
					if ( argText[0]=='"' && argText[argText.Length-1]=='"' ) 
					{
						types[i] = typeof(System.String);
						args[i] = argText.Substring(1,argText.Length-2);
					} else {
						types[i] = typeof(System.Int32);
						args[i] = Int32.Parse(argText);
					}
				}
			} catch ( System.Exception ) {
				return "[BindMethodString:error in indexer call]";
			}

			if ( this._dataObject==null ) return "[BindDataString:No Data Bound]";
			Type t = _dataObject.GetType(); 
			MethodInfo[] mInfos = t.GetMethods();
			MethodInfo method = null;
			// Matches overloads by name and by exact parameter types, in the same way as indexers.
			foreach (MethodInfo m2 in mInfos ) if ( m2.Name == methodName ) 
				{
					bool match = true;
					ParameterInfo[] pis = m2.GetParameters();
					if ( pis.Length == types.Length ) 
					{
						for ( int i = 0; i < pis.Length; i++ ) if ( pis[i].ParameterType != types[i] ) 
							{
								match = false;
								break;
							}
						if ( match ) 
						{
							if ( method != null ) 
							{
								string argTypes = "";
								for ( int i = 0;  i < types.Length; i++ ) 
								{
									if ( i > 0 ) argTypes+=",";
									argTypes += types[i].Name;
								}
								return "[BindDataString:Multiple matches for method["+argTypes+"]]";
							}
							method = m2;
						}
					}
				}
			if ( method == null ) return "[BindDataString:Method not found]";						
			if ( !method.IsPublic ) return "[BindDataString:Method is not public, not invokable!]";						

			_value = method.Invoke( _dataObject, args );
			if ( _value == null ) return ""; 

			string restMember = m.Groups[3].Value;
			if ( restMember != null && restMember.Length > 0 ) _value = GetValue( restMember, (object)_value );
			return "";
		}


		private string GetValuePropertyMatchEvaulator ( Match m ) 
		{
			string propertyName=m.Groups[1].Value;
			if ( propertyName.Length == 0 ) return "";
			if ( this._dataObject==null ) return "[BindDataString:No Data Bound]";
			// HashtableString data is looked up by key instead of by reflection; any remaining
			// path continues on the value found.
			if ( _dataObject is HashtableString ) { _value = ((HashtableString)_dataObject)[ propertyName ]; string restHt = m.Groups[2].Value; if ( restHt.Length > 0 ) _value = GetValue( restHt, _value ); return ""; }
			// GetProperty looks up the exact, case-sensitive name.
			PropertyInfo p = _dataObject.GetType().GetProperty(propertyName);
			if ( p == null ) return "[BindDataString:Property "+propertyName+" not found]";			
			if ( !p.CanRead ) return "[BindDataString:Can't read from "+propertyName+", not gettable!]";						

			_value = p.GetValue( this._dataObject, null );
			string restMember = m.Groups[2].Value;
			if ( restMember != null && restMember.Length > 0 ) _value = GetValue( restMember, _value );
			return "";
		}

		/// <summary>
		/// Handles Container.DataItem[...] blocks for Eval. Argument parsing and indexer selection
		/// work as in GetValueIndexerMatchEvaulator, but the result is rendered as text.
		/// </summary>
		private string BindDataIndexerMatchEvaulator( Match m ) 
		{
			string indexerName="Item";
			System.Type[] types = null;
			object[] args = null;
			try
			{
				string argValues = m.Groups[1].Value;
				string[] argArray = argValues.Split(new char[]{','});
				types = new Type[argArray.Length];
				args = new object[argArray.Length];
				for ( int i = 0; i < argArray.Length; i++ ) 
				{
					string argText = argArray[i].Trim();
					if ( argText[0]=='"' && argText[argText.Length-1]=='"' ) 
					{
						types[i] = typeof(System.String);
						args[i] = argText.Substring(1,argText.Length-2);
					} else {
						types[i] = typeof(System.Int32);
						args[i] = Int32.Parse(argText);
					}
				}
			} catch ( System.Exception ) {
				return "[BindIndexerString:error in indexer call]";
			}

			if ( this._dataObject==null ) return "[BindDataString:No Data Bound]";
			Type t = _dataObject.GetType(); 
			PropertyInfo[] pInfos = t.GetProperties();
			PropertyInfo indexer = null;
			foreach (PropertyInfo p in pInfos ) if ( p.Name == indexerName ) 
			{
				bool match = true;
				ParameterInfo[] pis = p.GetIndexParameters();
				if ( pis.Length == types.Length ) 
				{
					for ( int i = 0; i < pis.Length; i++ ) if ( pis[i].ParameterType != types[i] ) 
					{
						match = false;
						break;
					}
					if ( match ) 
					{
						if ( indexer != null ) 
						{
							string argTypes = "";
							for ( int i = 0;  i < types.Length; i++ ) 
							{
								if ( i > 0 ) argTypes+=",";
								argTypes += types[i].Name;
							}
							return "[BindDataString:Multiple matches for indexer["+argTypes+"]]";
						}
						indexer = p;
					}
				}
			}
			if ( indexer == null ) return "[BindDataString:Indexer not found]";						
			if ( !indexer.CanRead ) return "[BindDataString:Can't read from Indexer, not gettable!]";						

			object value = indexer.GetValue( _dataObject, args );
			if ( value == null ) return ""; 

			string restMember = m.Groups[2].Value;
			// A member after the indexer is rendered by running Eval again on the indexer result
			// with a built property block.
			if ( restMember != null && restMember.Length > 0 ) return Eval("<%#"+restMember+"%>",value);
			else return value.ToString();
		}

		private string BindDataPropertyMatchEvaulator ( Match m ) 
		{
			string propertyName=m.Groups[1].Value;
			if ( propertyName.Length == 0 ) return "";
			if ( this._dataObject==null ) return "[BindDataString:No Data Bound]";
			// Key lookup replaces reflection for HashtableString data, and the value found is
			// inserted as it is.
			if ( _dataObject is HashtableString ) return ((HashtableString)_dataObject)[ propertyName ];
			PropertyInfo p = _dataObject.GetType().GetProperty(propertyName);
			if ( p == null ) return "[BindDataString:Property "+propertyName+" not found]";			
			if ( !p.CanRead ) return "[BindDataString:Can't read from "+propertyName+", not gettable!]";						

			object value = p.GetValue( this._dataObject, null );
			// A null property value renders as empty text.
			if ( value == null ) return ""; 

			return value.ToString();
		}

		/// <summary>
		/// Uses a one-use instance because the evaluators read the bound object from instance
		/// fields.
		/// </summary>
		public static string Eval( string text, object data )
		{
			BindEvaluator eval = new BindEvaluator( text, data );
			return eval.Eval();
		}
		/// <summary>
		/// Throws ApplicationException with the bracketed message when any step of the path cannot
		/// be resolved.
		/// </summary>
		public static object GetValue( string member, object data )
		{
			BindEvaluator eval = new BindEvaluator( member, data );
			return eval.GetValue();
		}

	}


}
