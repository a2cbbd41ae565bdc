/*
 * Fills ASP.NET-style <%# ... %> tags in a text template, and walks a member path to fetch a
 * value, using reflection on a data object. The static Eval builds an instance that runs two regex
 * passes: tags starting with Container.DataItem[...] go to the indexer evaluator, and every other
 * tag is read as a single property name. The static GetValue builds an instance that tries a
 * method call, then an indexer, then a property at the head of the path, and each evaluator hands
 * the rest of the path to a fresh GetValue on the value it found. Regex match evaluators can only
 * return strings, so the GetValue evaluators store the found object in _value and return an empty
 * string for success or a bracketed message for failure. Eval leaves those messages in the output
 * text, while GetValue throws them as ApplicationException.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Se.AlteTec.Data
{
	/// <summary>
	/// The &lt;%#= expression %&gt; syntax used by the ASP.NET data
	/// bound controls is very useful indeed.  This class exists to
	/// provide a way of performing that html templating in
	/// directly pretty much the exact way asp.net does it
	/// except offering it to your code directly as a static method.
	/// </summary>
	public class BindEvaluator
	{
		/// <summary>
		/// Template text for Eval, or the member path for GetValue.
		/// </summary>
		string _text;
		/// <summary>
		/// Object the members are read from; when it is null, each evaluator returns the "No Data
		/// Bound" message instead of a value.
		/// </summary>
		object _dataObject;
		/// <summary>
		/// Result of the last successful step in GetValue; it is set by the match evaluators
		/// because their own return value carries only the success-or-error string.
		/// </summary>
		object _value;

		public BindEvaluator( string text, object dataObject )
		{
			_text = text;
			_dataObject = dataObject;
		}

		/// <summary>
		/// The cast sends the call to the object constructor; without it the call would resolve to
		/// this same overload.
		/// </summary>
		public BindEvaluator( string text, HashtableString dataObject ) :
			this(text, (object) dataObject )
		{}

		/// <summary>
		/// Performs the substitution of the given Databound html snippet.
		/// </summary>
		/// <returns>A string with the processed substitutions.</returns>
		private string Eval()
		{
			// In the first pass the lazy (.*?)\] stops at the first closing bracket, so for
			// <%#Container.DataItem["id"].Name%> group 1 is "id" with its quotes and group 2 is
			// Name.
			string methodEvaulatorString = _text;

			// bind using []'s for dictionaries
			methodEvaulatorString = Regex.Replace(methodEvaulatorString, @"<%#Container.DataItem\[(.*?)\]\.?(.*?)%>", new MatchEvaluator(BindDataIndexerMatchEvaulator));
			// This pass runs second, so it only sees tags the indexer pass left in place; the
			// whole text between <%# and %> is taken as one property name, untrimmed, so spaces
			// inside the tag become part of the name.
			methodEvaulatorString = Regex.Replace(methodEvaulatorString, @"<%#(.*?)%>", new MatchEvaluator(BindDataPropertyMatchEvaulator));

			return methodEvaulatorString;
		}

		private object GetValue()
		{
			string methodEvaulatorString = _text;
			
			// Each pattern is anchored at the start and consumes the rest of the line, so a match
			// replaces the text with just the evaluator's return: empty on success, a message on
			// failure. An unchanged result means no match, and the next form is tried. Example:
			// "GetName().Length" gives method GetName, no arguments, remainder Length.
			string ret = Regex.Replace(methodEvaulatorString, @"^([^\.\[\(]+)\(([^\)]*)\)\.?(.*)", new MatchEvaluator(GetValueMethodMatchEvaulator));
			if (ret.Length == 0)
				return _value;

			if (ret != methodEvaulatorString)
				throw new ApplicationException(ret);

			// Indexer form such as "[0]" or ["key"], mostly reached for nested paths like the
			// "[0]" left over from "Items[0]".
			ret = Regex.Replace(methodEvaulatorString, @"^\[([^\]]*)\]\.?(.*)", new MatchEvaluator(GetValueIndexerMatchEvaulator));
			if (ret.Length == 0)
				return _value;

			if (ret != methodEvaulatorString)
				throw new ApplicationException(ret);

			// Property form; the optional dot lets "Items[0]" split into Items and "[0]". A path
			// fitting none of the three forms, such as ".x", comes back unchanged and non-empty
			// and is thrown. An empty path returns null.
			methodEvaulatorString = Regex.Replace(methodEvaulatorString, @"^([^\.\[]+)\.?(.*)", new MatchEvaluator(GetValuePropertyMatchEvaulator));
			if (methodEvaulatorString.Length > 0) // nothing left over
				throw new ApplicationException(methodEvaulatorString);

			return _value;
		}

		/// <summary>
		/// Perform an html/style substitution for expressions databound within the
		/// given Html Text.
		/// </summary>
		/// <param name="text">The text including html and templated databound xml code of the form &lt;%# Container.DataItem[&quot;primarykey&quot;] %&gt; or such syntax.</param>
		/// <param name="data">A Hashtable of Strings that can be used to perform the variable substitutions indicated in the text.</param>
		/// <returns>A processed result of the original text string.</returns>
		public static string Eval( string text, object data)
		{
			BindEvaluator applicationEvaluator = new BindEvaluator(text, data);
			return applicationEvaluator.Eval();
		}

		/// <summary>
		/// Throws ApplicationException carrying the evaluator message when any step of the path
		/// fails.
		/// </summary>
		public static object GetValue( string member, object data)
		{
			BindEvaluator applicationEvaluator = new BindEvaluator(member, data);
			return applicationEvaluator.GetValue();
		}

		/// <summary>
		/// Resolves "[args]" against public properties named Item, the name C# gives indexers by
		/// default.
		/// </summary>
		private string GetValueIndexerMatchEvaulator(System.Text.RegularExpressions.Match m)
		{
			string propertyName = "Item";


			// Get the paramater information
			System.Type[] parmTypes = null;
			object[] parmValues = null;

			try
			{
				// Each comma-separated argument becomes a string when wrapped in double quotes and
				// an int otherwise; for ["a", 2] the types are string and int. An empty argument
				// or a non-integer fails here and yields the error message.
				string[] parms = m.Groups[1].Value.Split(',');
				parmTypes = new System.Type[parms.Length];
				parmValues = new object[parms.Length];

				for (int i=0; i<parms.Length; i++)
				{
					string s = parms[i].Trim();

					if (s[0]=='"' && s[s.Length-1]=='"')
					{
						parmTypes[i] = typeof(string);
						parmValues[i] = s.Substring(1, s.Length-2);
					}
					else
					{
						parmTypes[i] = typeof(int);
						parmValues[i] = int.Parse(s);
					}
				}
			}
			catch (Exception)
			{
				return "[BindIndexerString:error in indexer call]";
			}


			if (_dataObject==null)
				return "[BindDataString:No Data Bound]";

			System.Type t = _dataObject.GetType();
			PropertyInfo[] props = t.GetProperties();
			PropertyInfo prop = null;

			// An overload matches only when its parameter count and every parameter type are
			// exactly equal; a second exact match ends the search with an error listing the
			// argument type names.
			foreach (PropertyInfo p in props)
			{
				if (p.Name == propertyName)
				{
					bool foundIt = true;
					ParameterInfo[] pi = p.GetIndexParameters();
					if (pi.Length != parmTypes.Length)
						continue;

					for (int i=0; i<pi.Length; i++)
					{
						// Note: Dcouble can only match with Dcouble,
						// we don't do any casting at this time, to keep it
						// simple
						if (pi[i].ParameterType != parmTypes[i])
							foundIt = false;
					}

					if (foundIt)
					{
						if (prop != null)
						{
							string msg = "";
							for (int i=0; i<parmTypes.Length; i++)
							{
								if (i>0) msg += ",";
								msg += parmTypes[i].Name;
							}
							return "[BindDataString:Multiple matches for indexer[" + msg + "]]";
						}
						else
						{
							prop = p;
						}
					}
				}
			}

			if ( prop == null )
				return "[BindDataString:Indexer not found]";

			if ( ! prop.CanRead )
				return "[BindDataString:Can't read from Indexer, not gettable!]";

			_value = prop.GetValue(_dataObject, parmValues);

			// A null result ends the walk with _value null; any remainder is not evaluated.
			if ( _value == null ) return String.Empty;

			// Group 2 holds the path after the closing bracket, e.g. Name in "[0].Name".
			string remainder = m.Groups[2].Value;
			if (remainder != null && remainder.Length > 0)
			{
				_value = GetValue(remainder, _value);
			}

			return string.Empty;
		}

		/// <summary>
		/// Same argument parsing and exact-type overload matching as the indexer form, but against
		/// public methods by name; empty parentheses give a zero-argument call.
		/// </summary>
		private string GetValueMethodMatchEvaulator(System.Text.RegularExpressions.Match m)
		{
			string methodName = m.Groups[1].Value;

			// Get the paramater information
			System.Type[] parmTypes = null;
			object[] parmValues = null;

			try
			{
				string[] parms = m.Groups[2].Value.Trim().Length == 0 ? new string[0] : m.Groups[2].Value.Split(',');
				parmTypes = new System.Type[parms.Length];
				parmValues = new object[parms.Length];

				for (int i=0; i<parms.Length; i++)
				{
					string s = parms[i].Trim();

					if (s[0]=='"' && s[s.Length-1]=='"')
					{
						parmTypes[i] = typeof(string);
						parmValues[i] = s.Substring(1, s.Length-2);
					}
					else
					{
						parmTypes[i] = typeof(int);
						parmValues[i] = int.Parse(s);
					}
				}
			}
			catch (Exception)
			{
				return "[BindMethodString:error in indexer call]";
			}


			if (_dataObject==null)
				return "[BindDataString:No Data Bound]";

			System.Type t = _dataObject.GetType();
			System.Reflection.MethodInfo[] methods = t.GetMethods();
			System.Reflection.MethodInfo method = null;

			foreach (System.Reflection.MethodInfo p in methods)
			{
				if (p.Name == methodName)
				{
					bool foundIt = true;
					ParameterInfo[] pi = p.GetParameters();
					if (pi.Length != parmTypes.Length)
						continue;

					for (int i=0; i<pi.Length; i++)
					{
						// Note: Dcouble can only match with Dcouble,
						// we don't do any casting at this time, to keep it
						// simple
						if (pi[i].ParameterType != parmTypes[i])
							foundIt = false;
					}

					if (foundIt)
					{
						if (method != null)
						{
							string msg = "";
							for (int i=0; i<parmTypes.Length; i++)
							{
								if (i>0) msg += ",";
								msg += parmTypes[i].Name;
							}
							return "[BindDataString:Multiple matches for method[" + msg + "]]";
						}
						else
						{
							method = p;
						}
					}
				}
			}

			if ( method == null )
				return "[BindDataString:Method not found]";

			if ( ! method.IsPublic )
				return "[BindDataString:Method is not public, not invokable!]";

			// An exception thrown by the invoked method is not caught here and escapes wrapped in
			// a TargetInvocationException.
			_value = method.Invoke(_dataObject, parmValues);

			if ( _value == null ) return String.Empty;

			string remainder = m.Groups[3].Value;
			if (remainder != null  && remainder.Length > 0)
			{
				_value = GetValue(remainder, _value);
			}

			return String.Empty;
		}

		/// <summary>
		/// Reads a plain property at the head of the path. A HashtableString data object is looked
		/// up by the name and returns at once, without applying group 2.
		/// </summary>
		private string GetValuePropertyMatchEvaulator(System.Text.RegularExpressions.Match m)
		{
			string propertyName = m.Groups[1].Value;

			if ( propertyName.Length==0 ) return String.Empty;

			if (_dataObject==null)
				return "[BindDataString:No Data Bound]";

			if (_dataObject is HashtableString)
			{
				_value = ((HashtableString)_dataObject)[propertyName];
				return String.Empty;
			}

			// GetProperty finds only public properties with this exact name.
			PropertyInfo prop = _dataObject.GetType().GetProperty(propertyName);

			if ( prop == null )
				return "[BindDataString:Property " + propertyName + " not found]";

			if ( ! prop.CanRead )
				return "[BindDataString:Can't read from " + propertyName + ", not gettable!]";

			_value = prop.GetValue(_dataObject, null);

			string remainder = m.Groups[2].Value;
			if (remainder != null && remainder.Length > 0)
			{
				_value = GetValue(remainder, _value);
			}

			return String.Empty;
		}


		/// <summary>
		/// Template counterpart of the indexer evaluator: the text it returns is written straight
		/// into the output, including any error message.
		/// </summary>
		private string BindDataIndexerMatchEvaulator(System.Text.RegularExpressions.Match m)
		{
			string propertyName = "Item";


			// Get the paramater information
			System.Type[] parmTypes = null;
			object[] parmValues = null;

			try
			{
				string[] parms = m.Groups[1].Value.Split(',');
				parmTypes = new System.Type[parms.Length];
				parmValues = new object[parms.Length];

				for (int i=0; i<parms.Length; i++)
				{
					string s = parms[i].Trim();

					if (s[0]=='"' && s[s.Length-1]=='"')
					{
						parmTypes[i] = typeof(string);
						parmValues[i] = s.Substring(1, s.Length-2);
					}
					else
					{
						parmTypes[i] = typeof(int);
						parmValues[i] = int.Parse(s);
					}
				}
			}
			catch (Exception)
			{
				return "[BindIndexerString:error in indexer call]";
			}


			if (_dataObject==null)
				return "[BindDataString:No Data Bound]";

			System.Type t = _dataObject.GetType();
			PropertyInfo[] props = t.GetProperties();
			PropertyInfo prop = null;

			foreach (PropertyInfo p in props)
			{
				if (p.Name == propertyName)
				{
					bool foundIt = true;
					ParameterInfo[] pi = p.GetIndexParameters();
					if (pi.Length != parmTypes.Length)
						continue;

					for (int i=0; i<pi.Length; i++)
					{
						// Note: Dcouble can only match with Dcouble,
						// we don't do any casting at this time, to keep it
						// simple
						if (pi[i].ParameterType != parmTypes[i])
							foundIt = false;
					}

					if (foundIt)
					{
						if (prop != null)
						{
							string msg = "";
							for (int i=0; i<parmTypes.Length; i++)
							{
								if (i>0) msg += ",";
								msg += parmTypes[i].Name;
							}
							return "[BindDataString:Multiple matches for indexer[" + msg + "]]";
						}
						else
						{
							prop = p;
						}
					}
				}
			}


			if ( prop == null )
				return "[BindDataString:Indexer not found]";

				if ( ! prop.CanRead )
				return "[BindDataString:Can't read from Indexer, not gettable!]";


			object val = prop.GetValue(_dataObject, parmValues);

			if ( val == null ) return String.Empty;

			string remainderMethod = m.Groups[2].Value;
			if (remainderMethod != null && remainderMethod.Length > 0)
			{
				// A remainder is evaluated by running Eval on a new tag built from it, with the
				// indexed value as the data object, so Name becomes <%#Name%> read as a property
				// of that value.
				return BindEvaluator.Eval("<%#" + remainderMethod + "%>", val);
			}

			// With no remainder, the value's ToString text is inserted.
			return val.ToString();
		}

		/// <summary>
		/// Default handler for tags that are not Container.DataItem indexers; returns the
		/// property's text, an empty string for null, or a bracketed message.
		/// </summary>
		private string BindDataPropertyMatchEvaulator(System.Text.RegularExpressions.Match m)
		{
			string propertyName = m.Groups[1].Value;

			if ( propertyName.Length==0 ) return String.Empty;

			if (_dataObject==null)
				return "[BindDataString:No Data Bound]";

			System.Type t = _dataObject.GetType();
			
			// HashtableString values are read by key instead of by reflection.
			if (_dataObject is HashtableString)
				return ((HashtableString)_dataObject)[propertyName];

			PropertyInfo prop = t.GetProperty(propertyName);

			if ( prop == null )
				return "[BindDataString:Property " + propertyName + " not found]";

			if ( ! prop.CanRead )
				return "[BindDataString:Can't read from " + propertyName + ", not gettable!]";

			object val = prop.GetValue(_dataObject, null);
	
			if ( val == null ) return String.Empty;

			return val.ToString();
		}
	}
}
