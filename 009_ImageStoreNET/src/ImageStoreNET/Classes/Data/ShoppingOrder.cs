/*
 * Holds one shopping order as supplied to its constructor. Its user, order rows and uncompressed
 * size are fetched from DataFactory on first read and then cached. Id, user, date, file count and
 * status name are read-only once built, while status, flags, zip data and delivery address can be
 * changed.
 */
using System;

using Se.AlteTec;


namespace ImageStoreNET.Classes.Data
{
	public class ShoppingOrder
	{
        #region Fields

        private int _id = 0;
        private int _userID;
        private Identity _user = null;
        private NullableDateTime _createDate = null;
        private int _nrOfFiles = 0;
        private int _status = 0;
        private bool _active = false;
        private bool _sendCD = false;
        private string _statusName = "";
        private string _zipPath = "";
        private long _zipSize = 0;
        /// <summary>
        /// Negative means the uncompressed size has not been fetched yet; UnZippedSize replaces it
        /// on first read.
        /// </summary>
        private long _unZippedSize = -1; // calculated on request
        private string _deliveryAdress = "";
        /// <summary>
        /// Stays null until OrderRows is first read.
        /// </summary>
        private ShoppingOrderRowList _orderRows = null;

        #endregion Fields

        #region Properties

        public static Type Type
        {
            get { return _dummy.GetType(); }
        }

        public int Id
        {
            get { return _id; }
        }

        public int UserID
        {
            get { return _userID; }
        }

        /// <summary>
        /// Returns the Identity matching UserID fetched from DataFactory.
        /// </summary>
        public Identity User
        {
            // Looks up the identity for UserID on first read. A null result is not cached, so
            // later reads try again.
            get
            {
                if (_user == null)
                {
                    _user = DataFactory.Instance.Users.GetIdentityByIdentityId(_userID);
                }

                return _user;
            }
        }

        public NullableDateTime CreateDate
        {
            get { return _createDate; }
        }

        public int NrOfFiles
        {
            get { return _nrOfFiles; }
        }
        
        public int Status
        {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        /// True if the order is not approved and paid or rejected by admin.
        /// </summary>
        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        /// <summary>
        /// True if the order is marked to be sent on CD.
        /// </summary>
        public bool SendCD
        {
            get { return _sendCD; }
            set { _sendCD = value; }
        }

        /// <summary>
        /// Name of the current status described by the string.
        /// </summary>
        public string StatusName
        {
            get { return _statusName; }
        }

        public string ZipPath
        {
            get { return _zipPath; }
            set { _zipPath = value; }
        }

        public long ZipSize
        {
            get { return _zipSize; }
            set { _zipSize = value; }
        }

        /// <summary>
        /// Calculates and returns total uncompressed file size of order. If any files are missing zero is returned.
        /// </summary>
        public long UnZippedSize
        {
            get
            {
                if (_unZippedSize < 0)
                {
                    // Zero is stored before the call, so if the call throws, the field is no
                    // longer negative and later reads return 0 without asking again. A negative
                    // result from DataFactory would be fetched again on the next read.
                    _unZippedSize=0;
                    _unZippedSize = DataFactory.Instance.GetOrderUncompressedFileSize(this);
                }

                return _unZippedSize;
            }
        }

        public string DeliveryAdress
        {
            get { return _deliveryAdress; }
            set { _deliveryAdress = value; }
        }

        /// <summary>
        /// Returns the ShoppingOrderRowList matching Id fetched from DataFactory.
        /// </summary>
        public ShoppingOrderRowList OrderRows
        {
            get 
            {
                // The empty list is cached before DataFactory fills it by id, so a second read
                // does not fetch again even if that fill stored nothing.
                if (_orderRows == null)
                {
                    _orderRows = new ShoppingOrderRowList();
                    DataFactory.Instance.GetOrderRows(_id, _orderRows);
                }

                return _orderRows;
            }
        }
        
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Stores the given values only; the user, rows and uncompressed size are loaded later on
        /// demand.
        /// </summary>
        public ShoppingOrder(int id, int userId, NullableDateTime createDate, int nrOfFiles, int status, bool active, bool sendCD, string statusName, string zipPath, long zipSize, string deliveryAdress)
        {
            _id = id;
            _userID = userId;
            _createDate = createDate;
            _nrOfFiles = nrOfFiles;
            _status = status;
            _active = active;
            _sendCD = sendCD;
            _statusName = statusName;
            _zipPath = zipPath;
            _zipSize = zipSize;
            _deliveryAdress = deliveryAdress;
        }

        #endregion Constructors

        #region Private fields

        /// <summary>
        /// Supplies the exact runtime type that ShoppingOrderList checks items against.
        /// </summary>
        private static ShoppingOrder _dummy = new ShoppingOrder(0, 0, null, 0, 0, false, false, null, null, 0, null);

        #endregion Private fields
    }
}
