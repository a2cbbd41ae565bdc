/*
 * Builds a user record from a CMS security identity, either one passed in or one loaded by id.
 * Both constructors copy the same fields: the name with the security user prefix added, the
 * description and the type. Only user identities also add email, first and last name, language and
 * company, and set _isUser.
 */
using System;
using System.Transactions;

using ImageVault.EPiServer4.Data;
using EPiServer.DataAbstraction;

namespace ImageVault.EPiServer4.Data
{
    [Serializable]
    public class UserImpl : ImageStoreNET.CMS.Data.User
    {

		internal UserImpl(Sid sid)
		{
            //Username for Episerver users are namespace qualified as returned by cms provider, use Windows Login for ImageVault
			_name = ImageStoreNET.Classes.Data.DataFactory.Instance.ISecurity.UserPrefix() + sid.Name;
			
			_description = sid.Description;
			// The type is converted by its numeric value, so the two enums have to keep matching
			// values.
			_userType = (ImageStoreNET.CMS.Data.UserType)sid.Type;

			if(sid is UserSid)
			{
				UserSid userSid = (UserSid) sid;
				
				_email = userSid.Email;
				_firstName = userSid.FirstName;
				_lastName = userSid.LastName;
				_isUser = true;
				_language = userSid.Language;
				_company = userSid.Company;
			}
		}

		internal UserImpl(int id)
		{
			Sid sid = Sid.Load(id);

            _name = ImageStoreNET.Classes.Data.DataFactory.Instance.ISecurity.UserPrefix() + sid.Name;
			_description = sid.Description;
			_userType = (ImageStoreNET.CMS.Data.UserType)sid.Type;
			if(sid is UserSid)
			{
				UserSid userSid = (UserSid) sid;
				
				_email = userSid.Email;
				_firstName = userSid.FirstName;
				_lastName = userSid.LastName;
				_isUser = true;
				_language = userSid.Language;
				_company = userSid.Company;
			}
		}
	}
}
