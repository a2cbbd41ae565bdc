/*
 * Holds a single right as a group-level setting: its id, name, type id and a free-form Value.
 * RightsType is the same id viewed as an enum value, so setting either view changes the other.
 */
using System;

namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// Class that holds a collection of rights (not per object, but as a group)
	/// </summary>
    public class Rights
    {
        [Obsolete("use typeof(Rights) instead. Will be removed in 2011")]
        public static Type Type { get { return typeof(Rights); } }
        public int TypeId { get { return _typeId; } }
        public int RightsId { get { return _rightsId; } }
        /// <summary>
        /// Setting RightsType rewrites RightsId; for example, assigning a member whose value is 3
        /// makes RightsId return 3.
        /// </summary>
        public RightsType RightsType
        {
            get { return (RightsType)RightsId; }
            set { _rightsId = (int)value; }
        }
        public string Name { get { return _name; } }
        /// <summary>
        /// Independent of the constructors, so it stays 0 until set.
        /// </summary>
        public int Value { get; set; }

        private readonly int _typeId;
        private int _rightsId;
        private readonly string _name;

        public Rights(int rightsId, string name, int typeId)
        {
            _rightsId = rightsId;
            _name = name;
            _typeId = typeId;
        }

        /// <summary>
        /// Only the id is assigned here, so Name is null and TypeId is 0.
        /// </summary>
        public Rights(RightsType rightsType)
        {
            RightsType = rightsType;
        }
    }
}
