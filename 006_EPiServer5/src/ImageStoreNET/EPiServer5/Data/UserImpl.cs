using System;
using System.Web.Security;
using ImageStoreNET.CMS.Data;

namespace ImageStoreNET.EPiServer5.Data {
    /// <summary>
    /// A user or role of the ASP.NET membership and role providers that EPiServer 5 uses
    /// </summary>
    [Serializable]
    public class UserImpl : User {

        /// <summary>
        /// The user of that name
        /// </summary>
        public UserImpl(string name)
            : this(name, true) {
        }

        /// <summary>
        /// The user (isUser) or role of that name
        /// </summary>
        public UserImpl(string name, bool isUser) {
            // The name carries the security user prefix, while the description keeps the bare
            // name.
            _name = ImageStoreNET.Classes.Data.DataFactory.Instance.ISecurity.UserPrefix() + name;
            _description = name;
            _isUser = isUser;
            // isUser picks AnyUserSid for users and AnyGroupSid for roles.
            _userType = isUser ? UserType.AnyUserSid : UserType.AnyGroupSid;
        }

        /// <summary>
        /// The user of the membership provider
        /// </summary>
        public UserImpl(MembershipUser user)
            : this(user.UserName, true) {
            _email = user.Email;
            // A membership comment replaces the bare-name description only when it is non-empty.
            if (!String.IsNullOrEmpty(user.Comment)) {
                _description = user.Comment;
            }
        }
    }
}
