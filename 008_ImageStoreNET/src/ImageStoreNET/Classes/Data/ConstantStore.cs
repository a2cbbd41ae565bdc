/*
 * Holds shared constants: request parameter and cookie names, negative ids for the special albums,
 * popup window settings and page-size choices. It also provides static helpers that turn text into
 * enums and back. GetSearchCondition reads operators written as words or symbols.
 * GetSearchConditionSymbol and GetSearchConditionSQLSymbol turn a SearchConditions value back into
 * text, and GetMenuModeType and ParseReturnValues parse simple option strings. The constructor is
 * private, so the class is used only through its static members.
 */
namespace ImageStoreNET.Classes.Data
{
	public class ConstantStore
	{
		#region Constants

		public const string PARAMETER_IMAGEID = "imageId";
		public const string PARAMETER_IMAGEFILEPATH = "ImageFilePath";
		public const string PARAMETER_RETURNVALUES = "ReturnValues";
		public const string PARAMETER_RETURNVALUEEPISTYLE = "ReturnValuesEpiStyle";
		public const string PARAMETER_IMAGESCOPE = "imageScope";
		public const string COOKIE_IMAGELISTINGHITSPERPAGEKEY = "IVHitsPerPage";
		public const string IVFAVORITALBUMSCOOKIEKEY = "IVFavoritAlbums";

		/// <summary>
		/// Special albums use the negative ids -1 to -8. The SpecialAlbums enum below reuses -1 to
		/// -4 as its values, so casts between the enum and these ints line up.
		/// </summary>
		public const int UploadAlbumID = -1;
		public const int ArchiveAlbumID = -2;
		public const int ShoppingAlbumID = -3;
		public const int PersonalAlbumID = -4;
		public const int FavoritesAlbumID = -5;
		public const int LatestUploadedFilesAlbumID = -6;
		public const int SearchResultAlbumID = -7;
		public const int PreSelectedFilesAlbumID = -8;

		public enum SpecialAlbums
		{
			UploadAlbum = UploadAlbumID,
			ArchiveAlbum = ArchiveAlbumID,
			ShoppingCartAlbum = ShoppingAlbumID,
			PersonalAlbum = PersonalAlbumID
		}

		public const int MetadataMaxLength = 2000;
	    public const int SqlDateFormat = 121;
		
		public const string MODAL_DIALOG_PARAMETERS = "width=830,height=710,resizable=yes,scrollbars=no";

		public const string ALBUM_BROWSE_DIALOG_PARAMETERS = "width=320,height=464,resizable=no,scrollbars=no";
	    public const string PRECACHEKEY = "ImageVaultFileCacheKey_";

		public static string[] NoneEditableFileExtensions = new[] {"pdf", "ps"};
		public static int[] PageListStepOptions = new[] {8, 12, 20, 50, 75, 100};
        public const string MODAL_LINKEDITOR_PARAMETERS = "dialogWidth:450px;dialogHeight:410px;edge:raised;resizable:yes;scroll:yes;status:no;help:no";

		#endregion

		private ConstantStore()
		{
			// Static class and is not meant to be instantiated!
		}

		/// <summary>
		/// Null gives None, and the input is trimmed and lowercased first, so " GT " gives Greater
		/// and "=&gt;" gives None.
		/// </summary>
		public static SearchConditions GetSearchCondition(string conditionName)
		{
			if (conditionName == null) return SearchConditions.None;
			switch (conditionName.Trim().ToLower())
			{
				case "and":
				case "&&":
					return SearchConditions.And;
				case "or":
				case "||":
					return SearchConditions.Or;
				case "greater":
				case ">":
				case "gt":
					return SearchConditions.Greater;
				case "lesser":
				case "<":
				case "lt":
					return SearchConditions.Lesser;
				case "equal":
				case "=":
				case "==":
				case "eq":
					return SearchConditions.Equal;
				case ">=":
				case "ge":
				case "greaterorequal":
					return SearchConditions.GreaterOrEqual;
				case "<=":
				case "le":
				case "lesserorequal":
					return SearchConditions.LesserOrEqual;
				case "notequal":
				case "ne":
				case "neq":
				case "!=":
					return SearchConditions.NotEqual;
				case "like":
					return SearchConditions.Like;
				default:
					return SearchConditions.None;
			}
		}

		/// <summary>
		/// Like, None and any other value without a symbol fall through to the enum's name, so Like
		/// gives "Like".
		/// </summary>
		public static string GetSearchConditionSymbol(SearchConditions condition)
		{
			switch (condition)
			{
				case SearchConditions.And:
					return "&&";
				case SearchConditions.Or:
					return "||";
				case SearchConditions.Equal:
					return "==";
				case SearchConditions.Greater:
					return ">";
				case SearchConditions.Lesser:
					return "<";
				case SearchConditions.GreaterOrEqual:
					return ">=";
				case SearchConditions.LesserOrEqual:
					return "<=";
				case SearchConditions.NotEqual:
					return "!=";
			}

			return "" + condition; // Fallback => Retrun the search condition in none  symbol format
		}

		/// <summary>
		/// And, Or, Equal and Like get their SQL spelling. The other comparisons reuse the symbol
		/// from GetSearchConditionSymbol, so NotEqual gives "!=". None, or any other value, throws
		/// ArgumentException.
		/// </summary>
		public static string GetSearchConditionSQLSymbol(SearchConditions condition)
		{
			switch (condition)
			{
				case SearchConditions.And:
					return "AND";
				case SearchConditions.Or:
					return "OR";
				case SearchConditions.Equal:
					return "=";
				case SearchConditions.Like:
					return "LIKE";
				case SearchConditions.Greater:
				case SearchConditions.Lesser:
				case SearchConditions.GreaterOrEqual:
				case SearchConditions.LesserOrEqual:
				case SearchConditions.NotEqual:
					return GetSearchConditionSymbol(condition);
			}

			throw new System.ArgumentException("The search condition is not supported by SQL", "condition");
		}

		/// <summary>
		/// Null is treated as empty and ends up as Normal. The input is lowercased but not trimmed,
		/// so " archive" also gives Normal.
		/// </summary>
		public static MenuModeTypes GetMenuModeType(string type)
		{
			if(type == null)
				type = "";
			switch (type.ToLower())
			{
				case "archive":
					return MenuModeTypes.Archive;
				case "shopping":
					return MenuModeTypes.Shopping;
				case "upload":
					return MenuModeTypes.Upload;
				case "personal":
					return MenuModeTypes.Personal;
			}
			return MenuModeTypes.Normal;
		}

		/// <summary>
		/// Handles three input shapes in order: a number StringUtil.ToInt turns into a value above
		/// -1, cast straight to ReturnValues; a comma-separated list; or one name. Unknown names
		/// and null give None.
		/// </summary>
		public static ReturnValues ParseReturnValues(string returnValue)
		{
			if (returnValue == null)
				return ReturnValues.None;

			int iReturnValue = Se.AlteTec.StringUtil.ToInt(returnValue, -1);
			if (iReturnValue > -1)
				return (ReturnValues) iReturnValue;

			if (returnValue.IndexOf(",") != -1)
			{
				string[] values = returnValue.Split(',');
				ReturnValues rv = ReturnValues.None;
				foreach (string s in values)
				{
					// Each part is parsed by recursion and the results are OR-ed together, so
					// "id,url" gives Id | Url and numeric parts also work.
					rv = rv | ParseReturnValues(s);
				}
				return rv;
			}

			switch (returnValue.Trim().ToLower())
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
    }
}
