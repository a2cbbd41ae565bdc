/*
 * Holds shared constant values and static helpers that turn loosely written text into enum values
 * and back. Search operator words or symbols map to SearchConditions, which can then be written
 * out either as code-style symbols or as SQL operators. For the comparison operators, the SQL form
 * reuses the code-style symbol. Menu mode names and return-value lists are parsed just as
 * forgivingly, and fall back to a neutral value instead of throwing.
 */
using Se.AlteTec;

namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// Summary description for ConstantStore.
	/// </summary>
	public class ConstantStore
	{
		#region "Constants"

		/// <summary>
		/// Names used as parameter keys; referencing these constants keeps every caller spelling
		/// each key the same way.
		/// </summary>
		public const string PARAMETER_IMAGEID = "imageId";
		public const string PARAMETER_RETURNVALUES = "ReturnValues";
		public const string PARAMETER_RETURNVALUEEPISTYLE = "ReturnValuesEpiStyle";
		public const string PARAMETER_IMAGESCOPE = "imageScope";

		/// <summary>
		/// album id for upload album
		/// </summary>
		public const int UploadAlbumID = -1;

		/// <summary>
		/// album id for archive album
		/// </summary>
		public const int ArchiveAlbumID = -2;

		/// <summary>
		/// album id for shopping album
		/// </summary>
		public const int ShoppingAlbumID = -3;

		/// <summary>
		/// album id for personal album
		/// </summary>
		public const int PersonalAlbumID = -4;
		#endregion


		// no instances!
		private ConstantStore()
		{
		}

		#region "Public methods"

		#region "Search functions"

		/// <summary>
		/// Matching ignores case and surrounding whitespace, so " GE " gives GreaterOrEqual. Null,
		/// empty or unknown text gives SearchConditions.None rather than an exception.
		/// </summary>
		public static SearchConditions GetSearchCondition( string conditionName )
		{
			if( conditionName == null )
			{
				return SearchConditions.None;
			}
			string conditionNameLower = conditionName.Trim().ToLower();
			switch( conditionNameLower )
			{
				case "and":
				case "&&":
					return SearchConditions.And;
				case "or":
				case "||":
					return SearchConditions.Or;
				case "greater":
				case "gt":
				case ">":
					return SearchConditions.Greater;
				case "lesser":
				case "lt":
				case "<":
					return SearchConditions.Lesser;
				case "equal":
				case "eq":
				case "=":
				case "==":
					return SearchConditions.Equal;
				case "greaterorequal":
				case "ge":
				case ">=":
					return SearchConditions.GreaterOrEqual;
				case "lesserorequal":
				case "le":
				case "<=":
					return SearchConditions.LesserOrEqual;
				case "notequal":
				case "ne":
				case "neq":
				case "!=":
					return SearchConditions.NotEqual;
				case "like":
					return SearchConditions.Like;
			}
			return SearchConditions.None;
		}
	

		/// <summary>
		/// Like and None have no symbol here, so they reach the fallback, which returns the enum
		/// name, e.g. "Like".
		/// </summary>
		public static string GetSearchConditionSymbol( SearchConditions condition )
		{
			switch(condition) {
					case SearchConditions.And:
							return("&&");
					case SearchConditions.Or:
							return("||");
					case SearchConditions.Equal:
							return("==");
					case SearchConditions.Greater:
							return(">");
					case SearchConditions.Lesser:
							return("<");
					case SearchConditions.GreaterOrEqual:
							return(">=");
					case SearchConditions.LesserOrEqual:
							return("<=");
					case SearchConditions.NotEqual:
							return("!=");
			}
			return(""+condition);
		}

		/// <summary>
		/// Greater, Lesser, GreaterOrEqual, LesserOrEqual and NotEqual borrow their text from
		/// GetSearchConditionSymbol, so NotEqual becomes "!=". None has no SQL form and reaches the
		/// ArgumentException.
		/// </summary>
		public static string GetSearchConditionSQLSymbol( SearchConditions condition )
		{
			switch(condition) {
								case SearchConditions.And:
										return("AND");
								case SearchConditions.Or:
										return("OR");
								case SearchConditions.Equal:
										return("=");
								case SearchConditions.Like:
									return("LIKE");
								case SearchConditions.Greater:
								case SearchConditions.Lesser:
								case SearchConditions.GreaterOrEqual:
								case SearchConditions.LesserOrEqual:
								case SearchConditions.NotEqual:
									 return( GetSearchConditionSymbol(condition) );
						}
						throw new System.ArgumentException("The search condition is not supported by SQL", "condition");
		}

		#endregion

		/// <summary>
		/// Null is treated as empty text. Matching ignores case but nothing is trimmed, so "
		/// archive" and any unknown name select MenuModeTypes.Normal.
		/// </summary>
		public static MenuModeTypes GetMenuModeType(string type)
		{
			if(type == null)
			{
				type = "";
			}
			switch(type.ToLower())
			{
				case "archive":
					return(MenuModeTypes.Archive);
				case "shopping":
					return(MenuModeTypes.Shopping);
				case "upload":
					return(MenuModeTypes.Upload);
				case "personal":
					return(MenuModeTypes.Personal);
				default:
					return(MenuModeTypes.Normal);
			}

		}

		/// <summary>
		/// parses return values e.g. "Album,Id" to ReturnValues
		/// </summary>
		/// <param name="returnValue"></param>
		/// <returns></returns>
		public static ReturnValues ParseReturnValues( string returnValue )
		{
			if(returnValue == null)
			{
				return ReturnValues.None;
			}
			// A numeric string is taken as an already combined flag value and cast directly, e.g.
			// "3" becomes (ReturnValues)3; only results above -1 take this path.
			int returnValueInt = StringUtil.ToInt( returnValue, -1 );
			if( returnValueInt > -1 )
			{
				return (ReturnValues) returnValueInt;
			}
			// A comma list is split and each piece is parsed recursively, and the results are
			// OR-ed together. So "Album, Id" gives Album | Id, and an unknown piece adds None.
			if(returnValue.IndexOf( "," ) != -1)
			{
				string[] returnValues = returnValue.Split(',');
				ReturnValues completeReturnValue = ReturnValues.None;
				foreach( string val in returnValues)
				{
					completeReturnValue |= ParseReturnValues( val );
				}
				return completeReturnValue;
			}
			// Single names are trimmed and lower-cased before matching; anything else gives None.
			switch( returnValue.Trim().ToLower() )
			{
				case "album":
					return ReturnValues.Album;
				case "alttext":
					return ReturnValues.AltText;
				case "id":
					return ReturnValues.Id;
				case "title":
					return ReturnValues.Title;
				case "url":
					return ReturnValues.Url;
			}
			return ReturnValues.None;
		}

		#endregion

		#region commonly-used data

		/// <summary>
		/// File extensions of files for which conversion output cannot be edited.
		/// </summary>
		public static string[] NoneEditableFileExtensions = new string[] {"pdf", "ps"};

		/// <summary>
		/// PageList step options [paging]
		/// </summary>
		public static int[] PageListStepOptions = new int[] {12,20,50,75,100};
		
		#endregion
	}
}
