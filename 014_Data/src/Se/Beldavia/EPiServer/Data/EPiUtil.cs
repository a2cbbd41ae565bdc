/*
 * Helpers for an EPiServer site: read the EPiServer assembly version from a web root's bin folder,
 * send one HTML mail to a set of personalized users, map schedule date parts to short codes, and
 * hold a read-only security identity record. An EPiUtil instance keeps only the root path given to
 * its constructor and a lazily cached version string. The mail and date-part helpers are static
 * and use no instance state.
 */
using System;
using System.Text;
using System.Web.Mail;
using static EPiServer.Global;
using EPiServer.Personalization;
using EPiServer.Scheduler;
using System.Reflection;

namespace Se.Beldavia.EPiServer.Data
{
    public class EPiUtil
    {
        private string _epiVersion;
        private string _webRootPath;

        public string EPiVersion
        {
            get
            {
                // The version is read once, on first access, from WebRootPath plus
                // "\bin\episerver.dll". Later reads return the cached four-part version string.
                if (_epiVersion == null)
                {
                    Assembly eps = Assembly.LoadFrom(WebRootPath + "\\bin\\episerver.dll");
                    if (eps != null)
                    {
                        _epiVersion = eps.GetName().Version.ToString();
                    }
                }
                return _epiVersion;
            }
        }

        public string WebRootPath
        {
            get
            {
                return _webRootPath;
            }
        }

        public EPiUtil(string webRootPath)
        {
            _webRootPath = webRootPath;
        }

        /// <summary>
        /// Wraps the single user in a one-element array, so it follows exactly the same validation
        /// and return rules as the array overload.
        /// </summary>
        public static bool SendMail(PersonalizedData user, string fromAdress, string subject, string body)
        {
            PersonalizedData[] users = new PersonalizedData[1];
            users[0] = user;
            return SendMail(users, fromAdress, subject, body);
        }

        /// <summary>
        /// Joins all valid users into one To header and sends a single message. The result is true
        /// only when at least one recipient was valid and the message was sent.
        /// </summary>
        public static bool SendMail(PersonalizedData[] users, string fromAdress, string subject, string body)
        {
            bool ret = true;
            string email_receiver = "";
            foreach (PersonalizedData user in users)
            {
                // An address counts only if "@" appears after its first character. "@host" gives
                // IndexOf 0 and is skipped, as are null users and null emails.
                if (user != null && user.Email != null && user.Email.IndexOf("@") > 0)
                {

                    // Each recipient is appended with a trailing semicolon, so two users give "\"A
                    // B\" <a@x>;\"C D\" <c@y>;".
                    email_receiver = "" + email_receiver + "\"" + user.FirstName + " " + user.LastName + "\" <" + user.Email + ">;";
                }
                else
                {
                    ret = false;
                }
            }

            if (email_receiver.Length > 0)
            {
                MailMessage oMessage = new MailMessage();
                oMessage.From = fromAdress;
                oMessage.To = email_receiver;
                oMessage.Subject = subject;
                oMessage.Headers["X-Mailer"] = "EPiServer 4";
                oMessage.BodyFormat = MailFormat.Html;
                oMessage.BodyEncoding = System.Text.Encoding.Default;
                oMessage.Body = body;
                // The SMTP server comes from the EPiServer configuration. An empty setting falls
                // back to the local machine.
                EPConfig.InitSmtpServer();
                if (String.IsNullOrEmpty(SmtpMail.SmtpServer))
                    SmtpMail.SmtpServer = "localhost";
                SmtpMail.Send(oMessage);
                // This overwrites any false set for skipped users, so invalid entries do not
                // change the result once any mail goes out.
                ret = true;
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Maps each date part to a two-letter code. Any value not listed returns an empty string.
        /// </summary>
        public static String GetShortScheduleDatePart(ScheduledDatePartEnum datePart)
        {
            switch (datePart)
            {
                case ScheduledDatePartEnum.Second:
                    return "ss";
                case ScheduledDatePartEnum.Minute:
                    return "mi";
                case ScheduledDatePartEnum.Hour:
                    return "hh";
                case ScheduledDatePartEnum.Day:
                    return "dd";
                case ScheduledDatePartEnum.Week:
                    return "wk";
                case ScheduledDatePartEnum.Month:
                    return "mm";
                case ScheduledDatePartEnum.Year:
                    return "yy";
            }
            return "";
        }
    }

    /// <summary>
    /// Immutable record of a security identity. All values are set only through the constructor.
    /// </summary>
    public class EPiSid
    {
        private int _sid;
        public int SID
        {
            get { return _sid; }
        }
        private int _type;
        public int Type
        {
            get { return _type; }
        }
        private string _name;
        public string Name
        {
            get { return _name; }
        }
        private string _description;
        public string Description
        {
            get { return _description; }
        }
        private string _adsPath;
        public string ADsPath
        {
            get { return _adsPath; }
        }
        private string _firstName;
        public string FirstName
        {
            get { return _firstName; }
        }
        private string _lastName;
        public string LastName
        {
            get { return _lastName; }
        }
        public bool IsUser
        {
            // Casts the stored integer Type to SecurityIdentityType and leaves the user test to
            // SidInfo.
            get { return global::EPiServer.Security.SidInfo.IsUser((global::EPiServer.Security.SecurityIdentityType)this.Type); }
        }


        public EPiSid(int sid, int type, string name, string description, string adsPath, string firstName, string lastName)
        {
            _sid = sid;
            _type = type;
            _name = name;
            _description = description;
            _adsPath = adsPath;
            _firstName = firstName;
            _lastName = lastName;
        }

    }

}
