using System;
using Se.AlteTec;

namespace ImageStoreNET.Classes.Data {
	/// <summary>
	/// This class represents an order.
	/// </summary>
	public class ShoppingOrder {
		/// <summary>
		/// Exists only so that Type can return the runtime type; its arguments are zeros, nulls and
		/// false.
		/// </summary>
		private static ShoppingOrder _dummy = new ShoppingOrder(0, String.Empty, null, 0, 0, false, false, null, null, 0, null);
		
		/// <summary>
		/// Type Type
		/// </summary>
		public static Type Type {
			get {
				return _dummy.GetType();
			}
		}
		private int _id;
		private string _username;
		private ImageStoreNET.CMS.Data.User _user;
		private Se.AlteTec.NullableDateTime _createDate;
		private int _nrOfFiles;
		private int _status;
		private bool _active;
		private bool _sendCD;
		private string _statusName = "";
		private string _zipPath = "";
		private long _zipSize;
		/// <summary>
		/// -1 means "not yet loaded"; see UnZippedSize.
		/// </summary>
		private long _unZippedSize = -1;
		private string _deliveryAdress = "";
		private ShoppingOrderRowList _orderRows;
		
		/// <summary>
		/// Create a new order.
		/// </summary>
		/// <param name="id">The id of the order.</param>
		/// <param name="username">The username.</param>
		/// <param name="createDate">The date and time the order was created.</param>
		/// <param name="nrOfFiles">The number of files in the order.</param>
		/// <param name="status">The status id.</param>
		/// <param name="active">If the order is active</param>
		/// <param name="sendCD">If the user should send the order as a CD</param>
		/// <param name="statusName">The name of the status.</param>
		/// <param name="zipPath">The name of the zip file.</param>
		/// <param name="zipSize">The zip size.</param>
		/// <param name="deliveryAdress">The delivery adress.</param>
		public ShoppingOrder(int id, string username, Se.AlteTec.NullableDateTime createDate, int nrOfFiles, int status, bool active, bool sendCD, string statusName, string zipPath,
			long zipSize, string deliveryAdress) {
			_id = id;
			_username = username;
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
		/// <summary>
		/// The id of the order.
		/// </summary>
		public int Id {
			get { return _id; }
		}

		/// <summary>
		/// The username of the user that created the order.
		/// </summary>
		public string Username {
			get { return _username; }
		}

		/// <summary>
		/// User
		/// </summary>
		public ImageStoreNET.CMS.Data.User User {
			get {
				// Loaded on first access and cached. A null result from GetUser is not cached, so
				// the lookup repeats on the next access.
				if(_user == null) {
					_user = DataFactory.Instance.ISecurity
						.GetUser(_username);
				}
				return _user;
			}
		}

		/// <summary>
		/// The date and time the order was created.
		/// </summary>
		public Se.AlteTec.NullableDateTime CreateDate {
			get { return _createDate; }
		}
		
		/// <summary>
		/// The number of files in the order.
		/// </summary>
		public int NrOfFiles {
			get { return _nrOfFiles; }
		}

		/// <summary>
		/// The status id;
		/// </summary>
		public int Status {
			get { return _status; }
			set { _status = value; }
		} 

		/// <summary>
		/// If the order is active.
		/// </summary>
		public bool Active {
			get { return _active; }
			set { _active = value; }
		}

		/// <summary>
		/// If the user should send the order as a CD.
		/// </summary>
		public bool SendCD {
			get { return _sendCD; }
			set { _sendCD = value; }
		}
		
		/// <summary>
		/// The name of the status.
		/// </summary>
		public string StatusName {
			get { return _statusName; }
		}
		
		/// <summary>
		/// The name of the zip file
		/// </summary>
		public string ZipPath {
			get {return _zipPath;}
			set {_zipPath = value;}
		}

		/// <summary>
		/// The size of the zip file.
		/// </summary>
		public long ZipSize {
			get { return _zipSize; }
			set { _zipSize = value; }
		}

		/// <summary>
		/// The size in bytes of the uncompressed files.
		/// </summary>
		public long UnZippedSize {
			get {
				// Set to 0 before the fetch. A reentrant read during the fetch then returns 0
				// instead of fetching again, and if the fetch throws, 0 stays cached and is never
				// retried. A negative result from the fetch is fetched again on the next read.
				if(_unZippedSize < 0) {
					_unZippedSize = 0;
					_unZippedSize = DataFactory.Instance.GetOrderUncompressedFileSize(this);
				}
				return _unZippedSize;
			}
		}

		/// <summary>
		/// The deliveryAdress.
		/// </summary>
		public string DeliveryAdress {
			get { return _deliveryAdress; }
			set { _deliveryAdress = value; }
		}
		
		/// <summary>
		/// OrderRows
		/// </summary>
		public ShoppingOrderRowList OrderRows {
			get {
				// The list is cached before it is filled. If GetOrderRows throws, the empty or
				// partly filled list is still returned on later reads.
				if(_orderRows == null) {
					_orderRows = new ShoppingOrderRowList();
					DataFactory.Instance.GetOrderRows(_id, _orderRows);
				}
				return _orderRows;
			}
		}
	}
}
