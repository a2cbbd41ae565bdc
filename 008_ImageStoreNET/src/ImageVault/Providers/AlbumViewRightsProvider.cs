/*
 * Reads and writes album view rights in SQL Server, where each right row belongs to an album and a
 * named identity and allows a maximum image size and/or a set of conversion formats. Each public
 * method opens its own connection through Open and passes it to static helpers. ReadRights loads
 * the right rows first and then their formats, and GetRightsForDataObject uses it to work out a
 * file's size and check each right with Allows. Writes go through SetMaxSize and
 * SetConversionFormat, which find or insert the right row by GetRightId and InsertRight and delete
 * it through RemoveIfEmpty once it allows nothing. The recursive variants repeat these writes for
 * each album found by the nested-set query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using ImageStoreNET.Classes.Data;
using ImageVault.Models;
using log4net;

namespace ImageVault.Providers
{
    /// <summary>
    /// The view rights of the albums: per album and user or group (IS_AlbumIdentityViewRights) the largest image size
    /// the identity may view (IS_ImageMaxSizes) and the conversion formats it may view
    /// (IS_AlbumIdentityConversionFormatsViewRights). Read into 003's model classes.
    /// </summary>
    public class AlbumViewRightsProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (AlbumViewRightsProvider));

        /// <summary>
        /// Nested-set query: an album's descendants have Lft and Rgt values inside the parent's
        /// range. Because the comparisons are &gt;= and &lt;=, the parent itself is returned as
        /// well.
        /// </summary>
        private const string SubAlbumsSql = @"SELECT subAlbums.Album_id FROM IS_Albums AS subAlbums 
	INNER JOIN IS_Albums AS parentAlbum ON subAlbums.Lft >= parentAlbum.Lft AND subAlbums.Rgt <= parentAlbum.Rgt 
	WHERE parentAlbum.Album_id = @AlbumId";

        /// <summary>
        /// The LEFT OUTER JOIN keeps rights that have no max size; their columns 4 and 5 are then
        /// NULL. The trailing space lets callers append a WHERE clause directly.
        /// </summary>
        private const string RightSelectSql = @"SELECT r.AlbumIdentityViewRights_id, r.Album_id, r.IdentityTypeId, r.IdentityName, r.MaxSizeId, m.MaxSize 
	FROM IS_AlbumIdentityViewRights r LEFT OUTER JOIN IS_ImageMaxSizes m ON m.MaxSizeId = r.MaxSizeId ";

        private readonly string _connectionString;

        public AlbumViewRightsProvider(string connectionString)
        {
            // An empty string is rejected with the same exception as null.
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }
            _connectionString = connectionString;
        }

        #region Max sizes

        /// <summary>
        /// The image sizes a view right may allow, smallest first.
        /// </summary>
        public IEnumerable<IS_ImageMaxSize> GetMaxSizes()
        {
            var result = new List<IS_ImageMaxSize>();
            // The rows are copied into a list before the connection is disposed, so callers can
            // enumerate the result after it is closed.
            using (SqlConnection connection = Open())
            using (SqlCommand cmd = new SqlCommand("SELECT MaxSizeId, MaxSize FROM IS_ImageMaxSizes ORDER BY MaxSize", connection))
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(new IS_ImageMaxSize { MaxSizeId = reader.GetInt32(0), MaxSize = reader.GetInt32(1) });
                }
            }
            return result;
        }

        public void CreateMaxSize(int maxSize)
        {
            using (SqlConnection connection = Open())
            {
                Execute(connection, "INSERT INTO IS_ImageMaxSizes (MaxSize) VALUES (@MaxSize)", "@MaxSize", maxSize);
            }
        }

        public void UpdateMaxSize(int maxSizeId, int maxSize)
        {
            using (SqlConnection connection = Open())
            {
                Execute(connection, "UPDATE IS_ImageMaxSizes SET MaxSize = @MaxSize WHERE MaxSizeId = @MaxSizeId", "@MaxSize", maxSize, "@MaxSizeId", maxSizeId);
            }
        }

        /// <summary>
        /// Deletes a max size; the view rights that used it no longer allow a size.
        /// </summary>
        public void DeleteMaxSize(int maxSizeId)
        {
            using (SqlConnection connection = Open())
            {
                // The rights are cleared first so that none of them still refers to the deleted
                // size id. Both statements run on one connection without a transaction.
                Execute(connection, "UPDATE IS_AlbumIdentityViewRights SET MaxSizeId = NULL WHERE MaxSizeId = @MaxSizeId", "@MaxSizeId", maxSizeId);
                Execute(connection, "DELETE FROM IS_ImageMaxSizes WHERE MaxSizeId = @MaxSizeId", "@MaxSizeId", maxSizeId);
            }
        }

        /// <summary>
        /// The view rights that allow a max size, with their albums (IS_Album).
        /// </summary>
        public IEnumerable<IS_AlbumIdentityViewRight> GetAlbumsWithMaxSize(int maxSizeId)
        {
            var result = new List<IS_AlbumIdentityViewRight>();
            using (SqlConnection connection = Open())
            {
                // The rights are fully read, and their readers closed, before the album command
                // runs, so only one reader is open on the connection at a time.
                List<IS_AlbumIdentityViewRight> rights = ReadRights(connection, RightSelectSql + "WHERE r.MaxSizeId = @MaxSizeId", "@MaxSizeId", maxSizeId);
                using (SqlCommand cmd = new SqlCommand("SELECT Album_id, AlbumName FROM IS_Albums WHERE Album_id = @AlbumId", connection))
                {
                    // One command is reused with a changing parameter value. A right whose album
                    // row is missing is left out of the result, and a NULL album name becomes "".
                    cmd.Parameters.Add("@AlbumId", SqlDbType.Int);
                    foreach (IS_AlbumIdentityViewRight right in rights)
                    {
                        cmd.Parameters["@AlbumId"].Value = right.Album_id;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                right.IS_Album = new IS_Album { Album_id = reader.GetInt32(0), AlbumName = reader.IsDBNull(1) ? "" : reader.GetString(1) };
                                result.Add(right);
                            }
                        }
                    }
                }
            }
            return result;
        }

        #endregion

        #region Reading view rights

        /// <summary>
        /// The view rights of an album, with their conversion formats and max sizes.
        /// </summary>
        public IEnumerable<IS_AlbumIdentityViewRight> GetRightsForAlbum(int albumId)
        {
            using (SqlConnection connection = Open())
            {
                // The list is returned from inside the using block; it is fully read before the
                // connection is disposed.
                return ReadRights(connection, RightSelectSql + "WHERE r.Album_id = @AlbumId ORDER BY r.IdentityTypeId, r.IdentityName", "@AlbumId", albumId);
            }
        }

        /// <summary>
        /// The view right of a user or group on an album, null when it has none.
        /// </summary>
        public IS_AlbumIdentityViewRight GetRightsForIdentity(string identityName, int albumId)
        {
            using (SqlConnection connection = Open())
            {
                // Matches on album and name only, not on identity type. When several rows match,
                // the first one read is returned.
                List<IS_AlbumIdentityViewRight> rights = ReadRights(connection, RightSelectSql + "WHERE r.Album_id = @AlbumId AND r.IdentityName = @IdentityName", "@AlbumId", albumId, "@IdentityName", identityName);
                return rights.Count > 0 ? rights[0] : null;
            }
        }

        /// <summary>
        /// The conversion formats a view right of an album can allow: the formats chosen for the album, the
        /// thumbnail formats when includeThumbnails, and the system format of the original (named SYSTEM) when
        /// includeOriginal.
        /// </summary>
        public IEnumerable<IS_ConversionFormat> GetConversionFormatsForAlbum(int albumId, bool includeOriginal, bool includeThumbnails)
        {
            var result = new List<IS_ConversionFormat>();
            // The result is ordered with the original's format first, then the album's non-system
            // formats by name, then the three thumbnail formats by width. Each
            // ReadConversionFormats call opens its own connection.
            if (includeOriginal)
            {
                ConversionFormat original = DataFactory.Instance.GetMatchingSystemConversionFormat(ConversionFormat.Original);
                result.AddRange(ReadConversionFormats("WHERE ConversionFormatId = @Id", "@Id", original.ConversionFormatId));
            }
            result.AddRange(ReadConversionFormats(@"WHERE ISNULL(SystemFormat, 0) = 0 AND ConversionFormatId IN 
	(SELECT ConversionFormatId FROM IS_AlbumConversionFormats WHERE Album_id = @Id) ORDER BY Name", "@Id", albumId));
            if (includeThumbnails)
            {
                result.AddRange(ReadConversionFormats("WHERE SystemFormat = 1 AND Name IN ('IconThumbnail', 'SmallThumbnail', 'BigThumbnail') ORDER BY Width"));
            }
            return result;
        }

        /// <summary>
        /// The view right of a user on a file: EveryoneAllowed (with UserAllowed) when everyone may view it,
        /// UserAllowed when the user, one of his roles or an editor may, else Forbidden. A right allows a view when
        /// the size (imageSize, else the size of the conversion format or of the original) is within its max size, or
        /// when it holds the conversion format (or a format of type Original, for the original).
        /// </summary>
        public ImageRight GetRightsForDataObject(string userName, string[] roles, bool isEditor, int dataObjectId, int conversionFormatId, int? imageSize)
        {
            using (SqlConnection connection = Open())
            {
                int albumId = 0;
                int originalSize = 0;
                bool found = false;
                // The file's size is the longer side of its stored format information, or 0 when
                // there is none, because of the LEFT OUTER JOIN and ISNULL.
                using (SqlCommand cmd = new SqlCommand(@"SELECT ISNULL(d.Album_id, 0), ISNULL(f.Width, 0), ISNULL(f.Height, 0) 
	FROM IS_DataObjects d LEFT OUTER JOIN IS_FormatInformations f ON f.DataObject_id = d.DataObject_id 
	WHERE d.DataObject_id = @DataObjectId", connection))
                {
                    cmd.Parameters.AddWithValue("@DataObjectId", dataObjectId);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            found = true;
                            albumId = Convert.ToInt32(reader.GetValue(0));
                            originalSize = Math.Max(Convert.ToInt32(reader.GetValue(1)), Convert.ToInt32(reader.GetValue(2)));
                        }
                    }
                }
                // An unknown data object is forbidden even for editors.
                if (!found)
                {
                    return ImageRight.Forbidden;
                }

                // The size that is checked comes from imageSize when it is given. Otherwise it is
                // the size of the conversion format, or the original size when conversionFormatId
                // is 0 or less. For example, for a 1200x900 file and a 400x300 format, the size is
                // 400.
                int size = originalSize;
                bool isOriginal = conversionFormatId <= 0;
                if (imageSize.HasValue)
                {
                    size = imageSize.Value;
                }
                else if (!isOriginal)
                {
                    size = GetConversionFormatSize(connection, conversionFormatId, originalSize);
                }

                bool everyoneAllowed = false;
                // Editors start as allowed, and rights can only add permissions. A file with no
                // album (albumId 0) therefore depends only on isEditor.
                bool userAllowed = isEditor;
                if (albumId > 0)
                {
                    string everyone = DataFactory.Instance.ISecurity.Everyone().Name;
                    List<IS_AlbumIdentityViewRight> rights = ReadRights(connection, RightSelectSql + "WHERE r.Album_id = @AlbumId", "@AlbumId", albumId);
                    // Each right is checked only if it allows this format and size. Suppose the
                    // Everyone group has a right with max size 800 on a 1200x900 original: with no
                    // imageSize the size is 1200 and that right does not count, but with imageSize
                    // 640 it grants both flags.
                    foreach (IS_AlbumIdentityViewRight right in rights)
                    {
                        if (!Allows(connection, right, conversionFormatId, isOriginal, size))
                        {
                            continue;
                        }
                        if (right.IdentityTypeId == (int)IdentityType.Group && IsName(right.IdentityName, everyone))
                        {
                            everyoneAllowed = true;
                            userAllowed = true;
                        }
                        else if (right.IdentityTypeId == (int)IdentityType.User && IsName(right.IdentityName, userName))
                        {
                            userAllowed = true;
                        }
                        else if (right.IdentityTypeId == (int)IdentityType.Group && roles != null)
                        {
                            foreach (string role in roles)
                            {
                                if (IsName(right.IdentityName, role))
                                {
                                    userAllowed = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // The check avoids building the message string when debug logging is off.
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("View right of " + userName + " on " + dataObjectId + " (format " + conversionFormatId + ", size " + size + "): everyone " + everyoneAllowed + ", user " + userAllowed);
                }

                // EveryoneAllowed is always returned together with UserAllowed, so callers that
                // test only UserAllowed also accept files everyone may view.
                if (everyoneAllowed)
                {
                    return ImageRight.EveryoneAllowed | ImageRight.UserAllowed;
                }
                return userAllowed ? ImageRight.UserAllowed : ImageRight.Forbidden;
            }
        }

        #endregion

        #region Writing view rights

        /// <summary>
        /// Copies the view rights of an album to a new (sub) album.
        /// </summary>
        public void CopyViewRightsToNewAlbum(int parentAlbumId, int newAlbumId)
        {
            using (SqlConnection connection = Open())
            {
                List<IS_AlbumIdentityViewRight> rights = ReadRights(connection, RightSelectSql + "WHERE r.Album_id = @AlbumId", "@AlbumId", parentAlbumId);
                foreach (IS_AlbumIdentityViewRight right in rights)
                {
                    // Each copied right gets a new id from InsertRight, and its conversion formats
                    // are inserted under that new id. The target album is not checked for rights
                    // it already has.
                    int id = InsertRight(connection, newAlbumId, right.IdentityName, right.IdentityTypeId, right.MaxSizeId);
                    foreach (IS_AlbumIdentityConversionFormatsViewRight format in right.IS_AlbumIdentityConversionFormatsViewRights)
                    {
                        Execute(connection, "INSERT INTO IS_AlbumIdentityConversionFormatsViewRights (AlbumIdentityViewRights_id, ConversionFormatId) VALUES (@Id, @ConversionFormatId)", "@Id", id, "@ConversionFormatId", format.ConversionFormatId);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the max size a user or group may view in an album (null for none).
        /// </summary>
        public void SetMaxSizeRightForIdentity(string identityName, IdentityType identityType, int? maxSizeId, int albumId)
        {
            using (SqlConnection connection = Open())
            {
                SetMaxSize(connection, identityName, identityType, maxSizeId, albumId);
            }
        }

        /// <summary>
        /// Sets the max size a user or group may view in an album and its sub albums (null for none).
        /// </summary>
        public void SetRecursiveMaxSizeRightForIdentity(string identityName, IdentityType identityType, int? maxSizeId, int albumId)
        {
            using (SqlConnection connection = Open())
            {
                // The sub album list is read in full before any update runs, and each album is
                // then updated separately.
                foreach (int id in GetAlbumAndSubAlbums(connection, albumId))
                {
                    SetMaxSize(connection, identityName, identityType, maxSizeId, id);
                }
            }
        }

        /// <summary>
        /// Gives (selected) or takes a conversion format view right of a user or group in an album.
        /// </summary>
        public void SetConversionFormatRightForIdentity(string identityName, IdentityType identityType, int albumId, int conversionFormatId, bool selected)
        {
            using (SqlConnection connection = Open())
            {
                SetConversionFormat(connection, identityName, identityType, albumId, conversionFormatId, selected);
            }
        }

        /// <summary>
        /// Gives (selected) or takes conversion format view rights of a user or group in an album and its sub albums.
        /// </summary>
        public void SetRecursiveConversionFormatRightForIdentity(string identityName, IdentityType identityType, int albumId, int[] conversionFormatIds, bool selected)
        {
            using (SqlConnection connection = Open())
            {
                foreach (int id in GetAlbumAndSubAlbums(connection, albumId))
                {
                    // Every format id is applied to every album. An empty conversionFormatIds
                    // array changes nothing.
                    foreach (int conversionFormatId in conversionFormatIds)
                    {
                        SetConversionFormat(connection, identityName, identityType, id, conversionFormatId, selected);
                    }
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns an open connection that the caller must dispose.
        /// </summary>
        private SqlConnection Open()
        {
            SqlConnection connection = new SqlConnection(_connectionString);
            connection.Open();
            return connection;
        }

        private static SqlCommand NewCommand(SqlConnection connection, string sql, object[] parameters)
        {
            SqlCommand cmd = new SqlCommand(sql, connection);
            // parameters holds alternating names and values. A trailing name without a value is
            // ignored, and a null value is sent as DBNull. For example, ("@A", 1, "@B", null)
            // gives @A = 1 and @B = NULL.
            for (int i = 0; i + 1 < parameters.Length; i += 2)
            {
                cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
            }
            return cmd;
        }

        private static void Execute(SqlConnection connection, string sql, params object[] parameters)
        {
            using (SqlCommand cmd = NewCommand(connection, sql, parameters))
            {
                cmd.ExecuteNonQuery();
            }
        }

        private static bool IsName(string identityName, string name)
        {
            // Case-insensitive ordinal comparison, in which a null name never matches. This is
            // used for user names, roles and the Everyone group.
            return name != null && string.Compare(identityName, name, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Reads view rights (the select of RightSelectSql) with their max sizes and conversion formats.
        /// </summary>
        private static List<IS_AlbumIdentityViewRight> ReadRights(SqlConnection connection, string sql, params object[] parameters)
        {
            var rights = new List<IS_AlbumIdentityViewRight>();
            using (SqlCommand cmd = NewCommand(connection, sql, parameters))
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                // All rows are read and the reader is closed before the format query runs. Only
                // then can the second query use the same connection.
                while (reader.Read())
                {
                    var right = new IS_AlbumIdentityViewRight
                                    {
                                        AlbumIdentityViewRights_id = reader.GetInt32(0),
                                        Album_id = reader.GetInt32(1),
                                        IdentityTypeId = reader.GetInt32(2),
                                        IdentityName = reader.GetString(3)
                                    };
                    // A max size is attached only when both the id and the joined size are
                    // present. A right whose size row is missing counts as having no max size.
                    if (!reader.IsDBNull(4) && !reader.IsDBNull(5))
                    {
                        right.IS_ImageMaxSize = new IS_ImageMaxSize { MaxSizeId = reader.GetInt32(4), MaxSize = reader.GetInt32(5) };
                    }
                    rights.Add(right);
                }
            }

            // Runs one query per right to load its conversion format ids, reusing a single command
            // with a changing parameter value.
            using (SqlCommand cmd = new SqlCommand("SELECT ConversionFormatId FROM IS_AlbumIdentityConversionFormatsViewRights WHERE AlbumIdentityViewRights_id = @Id", connection))
            {
                cmd.Parameters.Add("@Id", SqlDbType.Int);
                foreach (IS_AlbumIdentityViewRight right in rights)
                {
                    cmd.Parameters["@Id"].Value = right.AlbumIdentityViewRights_id;
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            right.IS_AlbumIdentityConversionFormatsViewRights.Add(new IS_AlbumIdentityConversionFormatsViewRight { ConversionFormatId = reader.GetInt32(0) });
                        }
                    }
                }
            }
            return rights;
        }

        private List<IS_ConversionFormat> ReadConversionFormats(string condition, params object[] parameters)
        {
            var formats = new List<IS_ConversionFormat>();
            // Each call uses its own connection rather than the caller's. The condition text is
            // appended directly after FROM, so it must begin with WHERE (optionally followed by
            // ORDER BY).
            using (SqlConnection connection = Open())
            using (SqlCommand cmd = NewCommand(connection, @"SELECT ConversionFormatId, Name, Format, Height, Width, DPI, KeepAspectRatio, SystemFormat 
	FROM IS_ConversionFormats " + condition, parameters))
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var format = new IS_ConversionFormat
                                     {
                                         ConversionFormatId = reader.GetInt32(0),
                                         Name = reader.GetString(1),
                                         Format = reader.GetString(2),
                                         KeepAspectRatio = Convert.ToByte(reader.GetValue(6))
                                     };
                    // Height, Width, DPI and SystemFormat may be NULL and then keep their model
                    // defaults. KeepAspectRatio is converted without a NULL check.
                    if (!reader.IsDBNull(3)) format.Height = Convert.ToInt32(reader.GetValue(3));
                    if (!reader.IsDBNull(4)) format.Width = Convert.ToInt32(reader.GetValue(4));
                    if (!reader.IsDBNull(5)) format.DPI = Convert.ToInt32(reader.GetValue(5));
                    if (!reader.IsDBNull(7)) format.SystemFormat = Convert.ToByte(reader.GetValue(7));
                    formats.Add(format);
                }
            }
            return formats;
        }

        /// <summary>
        /// The longest side a conversion format gives an image of originalSize (the original size if it keeps it).
        /// </summary>
        private static int GetConversionFormatSize(SqlConnection connection, int conversionFormatId, int originalSize)
        {
            using (SqlCommand cmd = new SqlCommand("SELECT ISNULL(Width, 0), ISNULL(Height, 0) FROM IS_ConversionFormats WHERE ConversionFormatId = @Id", connection))
            {
                cmd.Parameters.AddWithValue("@Id", conversionFormatId);
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // The format's longer side is used only when it is positive and smaller
                        // than the original. For a 1200 original, a 400x300 format gives 400,
                        // while a 2000x1500 format or one with no dimensions gives 1200. When the
                        // original size is 0, any positive format size is used.
                        int size = Math.Max(Convert.ToInt32(reader.GetValue(0)), Convert.ToInt32(reader.GetValue(1)));
                        if (size > 0 && (originalSize == 0 || size < originalSize))
                        {
                            return size;
                        }
                    }
                }
            }
            return originalSize;
        }

        private static bool Allows(SqlConnection connection, IS_AlbumIdentityViewRight right, int conversionFormatId, bool isOriginal, int size)
        {
            // A right allows a view in one of three ways: the size is within its max size (an
            // exact equality counts), it lists the requested format, or, for the original, it
            // lists any format whose Format is 'Original'.
            if (right.IS_ImageMaxSize != null && size <= right.IS_ImageMaxSize.MaxSize)
            {
                return true;
            }
            foreach (IS_AlbumIdentityConversionFormatsViewRight format in right.IS_AlbumIdentityConversionFormatsViewRights)
            {
                if (!isOriginal && format.ConversionFormatId == conversionFormatId)
                {
                    return true;
                }
            }
            // The database is queried only for the original and only when the right lists formats
            // at all.
            if (isOriginal && right.IS_AlbumIdentityConversionFormatsViewRights.Count > 0)
            {
                using (SqlCommand cmd = new SqlCommand(@"SELECT COUNT(*) FROM IS_AlbumIdentityConversionFormatsViewRights v 
	INNER JOIN IS_ConversionFormats c ON c.ConversionFormatId = v.ConversionFormatId 
	WHERE v.AlbumIdentityViewRights_id = @Id AND c.Format = 'Original'", connection))
                {
                    cmd.Parameters.AddWithValue("@Id", right.AlbumIdentityViewRights_id);
                    return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                }
            }
            return false;
        }

        private static List<int> GetAlbumAndSubAlbums(SqlConnection connection, int albumId)
        {
            var ids = new List<int>();
            using (SqlCommand cmd = new SqlCommand(SubAlbumsSql, connection))
            {
                cmd.Parameters.AddWithValue("@AlbumId", albumId);
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(reader.GetInt32(0));
                    }
                }
            }
            // The album is added when the nested-set query did not return it, so the album is
            // always updated itself, even when it has no row in IS_Albums.
            if (!ids.Contains(albumId))
            {
                ids.Add(albumId);
            }
            return ids;
        }

        /// <summary>
        /// The id of the view right of an identity on an album, 0 when it has none.
        /// </summary>
        private static int GetRightId(SqlConnection connection, string identityName, IdentityType identityType, int albumId)
        {
            // Matches on album, identity type and name. MAX gives the highest id if there are
            // duplicate rows, and ISNULL turns "no row" into 0.
            using (SqlCommand cmd = NewCommand(connection, @"SELECT ISNULL(MAX(AlbumIdentityViewRights_id), 0) FROM IS_AlbumIdentityViewRights 
	WHERE Album_id = @AlbumId AND IdentityTypeId = @IdentityTypeId AND IdentityName = @IdentityName",
                new object[] { "@AlbumId", albumId, "@IdentityTypeId", (int)identityType, "@IdentityName", identityName }))
            {
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        private static int InsertRight(SqlConnection connection, int albumId, string identityName, int identityTypeId, int? maxSizeId)
        {
            // SCOPE_IDENTITY in the same batch returns the id of the row just inserted. A null
            // maxSizeId is stored as NULL through NewCommand.
            using (SqlCommand cmd = NewCommand(connection, @"INSERT INTO IS_AlbumIdentityViewRights (Album_id, IdentityTypeId, IdentityName, MaxSizeId) 
	VALUES (@AlbumId, @IdentityTypeId, @IdentityName, @MaxSizeId); 
SELECT CAST(SCOPE_IDENTITY() AS int)",
                new object[] { "@AlbumId", albumId, "@IdentityTypeId", identityTypeId, "@IdentityName", identityName, "@MaxSizeId", maxSizeId }))
            {
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        private static void SetMaxSize(SqlConnection connection, string identityName, IdentityType identityType, int? maxSizeId, int albumId)
        {
            int id = GetRightId(connection, identityName, identityType, albumId);
            // With no existing right, clearing the max size does nothing and setting one inserts a
            // right that has only that size.
            if (id == 0)
            {
                if (maxSizeId != null)
                {
                    InsertRight(connection, albumId, identityName, (int)identityType, maxSizeId);
                }
                return;
            }
            Execute(connection, "UPDATE IS_AlbumIdentityViewRights SET MaxSizeId = @MaxSizeId WHERE AlbumIdentityViewRights_id = @Id", "@MaxSizeId", maxSizeId, "@Id", id);
            // After the update, the right is removed if it now has neither a max size nor any
            // formats.
            RemoveIfEmpty(connection, id);
        }

        private static void SetConversionFormat(SqlConnection connection, string identityName, IdentityType identityType, int albumId, int conversionFormatId, bool selected)
        {
            int id = GetRightId(connection, identityName, identityType, albumId);
            if (id == 0)
            {
                // Unselecting a format on an identity that has no right returns without creating a
                // row.
                if (!selected)
                {
                    return;
                }
                id = InsertRight(connection, albumId, identityName, (int)identityType, null);
            }
            // The delete always runs first, so selecting a format that is already present leaves
            // exactly one row for it.
            Execute(connection, "DELETE FROM IS_AlbumIdentityConversionFormatsViewRights WHERE AlbumIdentityViewRights_id = @Id AND ConversionFormatId = @ConversionFormatId", "@Id", id, "@ConversionFormatId", conversionFormatId);
            if (selected)
            {
                Execute(connection, "INSERT INTO IS_AlbumIdentityConversionFormatsViewRights (AlbumIdentityViewRights_id, ConversionFormatId) VALUES (@Id, @ConversionFormatId)", "@Id", id, "@ConversionFormatId", conversionFormatId);
            }
            else
            {
                RemoveIfEmpty(connection, id);
            }
        }

        /// <summary>
        /// Removes a view right that allows nothing (no max size and no conversion format).
        /// </summary>
        private static void RemoveIfEmpty(SqlConnection connection, int id)
        {
            // Both conditions are checked in SQL at delete time. A right that still has a max size
            // or at least one format is kept.
            Execute(connection, @"DELETE FROM IS_AlbumIdentityViewRights WHERE AlbumIdentityViewRights_id = @Id AND MaxSizeId IS NULL 
	AND NOT EXISTS (SELECT * FROM IS_AlbumIdentityConversionFormatsViewRights WHERE AlbumIdentityViewRights_id = @Id)", "@Id", id);
        }

        #endregion
    }
}
