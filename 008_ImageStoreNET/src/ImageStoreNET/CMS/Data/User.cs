/*
 * Read-only description of a user or group account: all fields are protected and exposed only
 * through getters, so any values must be assigned from a derived class.
 */
using ImageStoreNET.Classes;

namespace ImageStoreNET.CMS.Data
{
    public class User
    {
        protected string _email;
        protected string _firstName;
        protected string _lastName;
        protected bool _isUser;
        protected UserType _userType;
        protected string _description;
        protected string _name;
        protected string _language;
        protected string _company;

        public string Email { get { return _email; } }
        public string FirstName { get { return _firstName; } }
        public string LastName { get { return _lastName; } }
        public bool IsUser { get { return _isUser; } }
        /// <summary>
        /// Derived from the same flag as IsUser, so every instance is exactly one of user or group.
        /// </summary>
        public bool IsGroup { get { return !_isUser; } }
        public UserType userType { get { return _userType; } }
        public string Description { get { return _description; } }
        public string Name { get { return _name; } }
        public string Language { get { return _language; } }
        public string Company { get { return _company; } }
    }
}
