/*
 * Holds one right: an id that doubles as the RightsType enum value, a display name, a type id for
 * the kind of object it applies to, and a mutable integer Value.
 */
using System;


namespace ImageStoreNET.Classes.Data
{
	public class Rights
    {
        #region Fields

        private int _typeId = 0;
        private int _rightsId = 0;
        private string _name = null;
        private int _value = 0;

        #endregion Fields

        #region Properties

        public static Type Type
        {
            get { return _dummy.GetType(); }
        }

        public int TypeId
        {
            get { return _typeId; }
        }

        /// <summary>
        /// Deprecated. Use RightsType.
        /// </summary>
        public int RightsId
        {
            get { return _rightsId; }
        }

        /// <summary>
        /// The rights type. Equals RightsId.
        /// </summary>
        public RightsType RightsType
        {
            // RightsType and RightsId share the same field, so setting one changes the other.
            get { return (RightsType)this.RightsId; }
            set { this._rightsId = (int)value; }
        }

        public string Name
        {
            get { return _name; }
        }

        public int Value
        {
            get { return _value; }
            set { _value = value; }
        }
        
        #endregion Properties

        #region Constructors

        public Rights(int rightsId, string name, int typeId)
        {
            _rightsId = rightsId;
            _name = name;
            _typeId = typeId;
        }

		/// <summary>
		/// Sets only the rights id. The name stays null, and TypeId and Value stay 0.
		/// </summary>
		public Rights(RightsType rightsType)
		{
			this.RightsType = rightsType;
		}

        #endregion Constructors
		
		#region Private fields

        /// <summary>
        /// Supplies the exact runtime type that RightsList checks items against.
        /// </summary>
        private static Rights _dummy = new Rights(0, null, 0);

		#endregion
	}
}
