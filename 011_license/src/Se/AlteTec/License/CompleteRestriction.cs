using System;
using System.Net;
using Microsoft.Win32;
using System.Management;

namespace Se.AlteTec.License
{
    /// <summary>
    /// Base class for restrictions
    /// </summary>
    public abstract class Restriction
    {
        /// <summary>
        /// Gets the description of the restriction
        /// </summary>
        public abstract string Description
        {
            get;
        }

        /// <summary>
        /// Setup runs at most once per instance. If Setup throws, this stays false and the next
        /// Validate runs Setup again.
        /// </summary>
        private bool _isSetup = false;

        /// <summary>
        /// Gets whether this restriction has been initialized with Setup() already
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        protected bool IsSetup
        {
            get
            {
                return _isSetup;
            }
        }
        /// <summary>
        /// Gets whether this restriction passed validation
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        protected bool IsValid = false;


        /// <summary>
        /// For possible uninitialized fields, such as reading the ipaddress of the computer
        /// or the date. This is to avoid this happening in the constructor, e.g. if the user
        /// does not need this restriction and does not call Validate()
        /// Called before InternalValidate, the first time Validate() is called
        /// Override if needed, and call the base method at the end.
        /// </summary>
        protected virtual void Setup()
        {
            _isSetup = true;
        }

        /// <summary>
        /// String of data the restriction is verifing
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public abstract string SignData
        {
            // The returned text takes part in the license signature, so changing its format, or
            // renaming a subclass, makes previously signed licenses stop matching.
            get;
        }

        /// <summary>
        /// Gets the license version required by this restriction
        /// </summary>
        public abstract int RequiredLicenseVersion
        {
            get;
        }

        /// <summary>
        /// Performs validation on the license, internal, to be overridden
        /// </summary>
        protected abstract void InternalValidate();

        /// <summary>
        /// Validates the restriction. Will throw exception on validation error
        /// </summary>
        public void Validate()
        {
            // Validate sets the flag itself as well, so an override that skips base.Setup still
            // runs only once.
            if (!IsSetup)
            {
                Setup();
                _isSetup = true;
            }
            InternalValidate();

        }
    }
}
namespace Se.AlteTec.License.RestrictionTypes
{
    /// <summary>
    /// Restriction - Marks a license as valid for demo purposes only
    /// </summary>
    public class DemoRestriction : Restriction
    {

        /// <summary>
        /// Gets the description of the restriction
        /// </summary>
        public override string Description
        {
            get
            {
                return "License is only valid for demo purposes";
            }
        }

        /// <summary>
        /// Gets the SignData
        /// WARNING: This data is used with the sign and hash value of the license
        /// Only supports immutable restrictions (attribute based string type restrictions)
        /// </summary>
        public override string SignData
        {
            get
            {
                // For example, "DemoRestriction:Yes". There is no variable data, so
                // InternalValidate never throws.
                return this.GetType().Name + ":Yes";
            }
        }
        /// <summary>
        /// Gets the license version required by this restriction
        /// </summary>
        public override int RequiredLicenseVersion
        {
            get
            {
                return 3;
            }
        }

        public DemoRestriction()
        {
        }

        /// <summary>
        /// Internal validate
        /// </summary>
        protected override void InternalValidate()
        {
        }

        /// <summary>
        /// Setup
        /// </summary>
        protected override void Setup()
        {
            base.Setup();
        }
    }
}
namespace Se.AlteTec.License.RestrictionTypes
{
    /// <summary>
    /// Restriction - Marks a license as valid for developing purposes only
    /// </summary>
    public class DeveloperRestriction : Restriction
    {
        /// <summary>
        /// Gets the description of the restriction
        /// </summary>
        public override string Description
        {
            get
            {
                return "License is only valid for developing purposes";
            }
        }

        /// <summary>
        /// Gets the SignData
        /// WARNING: This data is used with the sign and hash value of the license
        /// Only supports immutable restrictions (attribute based string type restrictions)
        /// </summary>
        public override string SignData
        {
            get
            {
                return this.GetType().Name + ":Yes";
            }
        }
        /// <summary>
        /// Gets the license version required by this restriction
        /// </summary>
        public override int RequiredLicenseVersion
        {
            get
            {
                return 2;
            }
        }

        public DeveloperRestriction()
        {
        }

        /// <summary>
        /// Internal validate
        /// </summary>
        protected override void InternalValidate()
        {
        }

        /// <summary>
        /// Setup
        /// </summary>
        protected override void Setup()
        {
            base.Setup();
        }
    }
}
namespace Se.AlteTec.License.RestrictionTypes
{
    /// <summary>
    /// Restriction - Restricts a license to an ipaddress
    /// </summary>
    public class IPAddressRestriction : Restriction
    {
        IPAddress _ipAddress;

        /// <summary>
        /// Gets/sets the ipaddress to restrict to
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("ipAddress")]
        public string Address
        {
            get
            {
                // The address must be set first; after the parameterless constructor alone,
                // reading it fails, as do Description, SignData and Setup.
                return _ipAddress.ToString();
            }
            set
            {
                try
                {
                    _ipAddress = IPAddress.Parse(value);
                }
                catch (Exception e)
                {
                    // The parse error is kept as the inner exception.
                    throw new LicenseException("Error parsing ipaddress " + value, e);
                }
            }
        }

        /// <summary>
        /// Gets the description of the restriction
        /// </summary>
        public override string Description
        {
            get
            {
                return "Restricts running to the ip address " + Address;
            }
        }

        /// <summary>
        /// Gets the SignData
        /// WARNING: This data is used with the sign and hash value of the license
        /// Only supports immutable restrictions (attribute based string type restrictions)
        /// </summary>
        public override string SignData
        {
            get
            {
                return this.GetType().Name + ":" + Address;
            }
        }
        /// <summary>
        /// Gets the license version required by this restriction
        /// </summary>
        public override int RequiredLicenseVersion
        {
            get
            {
                return 1;
            }
        }
        /// <summary>
        /// Creates a new ip restriction
        /// </summary>
        public IPAddressRestriction()
        {
        }

        /// <summary>
        /// Creates a new ipaddress restriction for the specified ipaddress
        /// </summary>
        /// <param name="ipaddress">Ipaddress</param>
        public IPAddressRestriction(IPAddress ipaddress)
        {
            this._ipAddress = ipaddress;
        }

        /// <summary>
        /// Internala validated
        /// </summary>
        protected override void InternalValidate()
        {
            if (!IsValid)
            {
                throw new LicenseException("This license is restricted to ipnumber " + Address);
            }
        }

        /// <summary>
        /// Setup
        /// </summary>
        protected override void Setup()
        {
            // IPAddress.None cannot be a restriction target.
            if (_ipAddress.Equals(IPAddress.None))
            {
                throw new LicenseException("Can't restrict to an empty ipaddress");
            }

            string strHostName = System.Net.Dns.GetHostName();
            // The host's own DNS entry supplies the addresses to compare. Loopback addresses never
            // count. The result is fixed at the first Validate, so later address changes need a
            // new instance.
            System.Net.IPHostEntry iphostentry = System.Net.Dns.GetHostByName(strHostName);
            foreach (IPAddress ipaddress in iphostentry.AddressList)
            {
                if ((!IPAddress.IsLoopback(ipaddress)) && (_ipAddress.Equals(ipaddress))) IsValid = true;
            }

            base.Setup();
        }
    }
}
namespace Se.AlteTec.License.RestrictionTypes
{
    /// <summary>
    /// Restriction - Restricts running  to a MAC address
    /// </summary>
    public class MACRestriction : Restriction
    {
        string _macAddress;

        /// <summary>
        /// Gets/sets the MacAddress
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("macAddress")]
        public string MACAddress
        {
            get
            {
                return _macAddress;
            }
            set
            {
                _macAddress = value;
                // Normalize
                if (_macAddress != null)
                {
                    // '-' is turned into ':' so both common spellings compare equal; case is
                    // ignored at comparison.
                    _macAddress = _macAddress.Replace("-", ":");
                }
            }
        }


        /// <summary>
        /// Gets the description of the restriction
        /// </summary>
        public override string Description
        {
            get
            {
                return "Restricts usage to the mac address " + MACAddress;
            }
        }


        /// <summary>
        /// Gets the SignData
        /// WARNING: This data is used with the sign and hash value of the license
        /// Only supports immutable restrictions (attribute based string type restrictions)
        /// </summary>
        public override string SignData
        {
            get
            {
                return this.GetType().Name + ":" + MACAddress;
            }
        }
        /// <summary>
        /// Gets the license version required by this restriction
        /// </summary>
        public override int RequiredLicenseVersion
        {
            get
            {
                return 1;
            }
        }


        /// <summary>
        /// Creates a new mac address restriction
        /// </summary>
        public MACRestriction()
        {
        }

        /// <summary>
        /// Creates a new mac address restriction
        /// </summary>
        /// <param name="macAddress">mac address to restrict on</param>
        public MACRestriction(string macAddress)
        {
            this.MACAddress = macAddress;
        }


        /// <summary>
        /// Internala validated
        /// </summary>
        protected override void InternalValidate()
        {
            if (!IsValid)
            {
                throw new LicenseException("This license is restricted to macAddress " + MACAddress);
            }
        }

        /// <summary>
        /// Setup
        /// </summary>
        protected override void Setup()
        {
            if (MACAddress == null || MACAddress.Length == 0)
            {
                throw new LicenseException("Cannot restrict to an empty MacAddress");
            }

            // The adapters are read through System.Net.NetworkInformation (WMI's Win32_NetworkAdapter is not on Mono)
            {
                foreach (System.Net.NetworkInformation.NetworkInterface adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    byte[] obj = adapter.GetPhysicalAddress().GetAddressBytes();
                    // Interfaces with no physical address, and loopback ones, are skipped.
                    if (obj.Length > 0)
                    {
                        if (adapter.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                        {
                            // BitConverter gives uppercase hex pairs joined by '-', e.g. bytes
                            // 0x0A,0x1B give "0A-1B", then "0A:1B".
                            string macaddress = BitConverter.ToString(obj).Replace("-", ":");
                            //Fix some NIC's which insert a w where they should have 2 `
                            if (macaddress.ToLower() == MACAddress.ToLower())
                            {
                                IsValid = true;
                                break;
                            }
                            else if (macaddress.ToLower() == MACAddress.ToLower().Replace("w", "`"))
                            {
                                IsValid = true;
                                break;
                            }
                            else if (macaddress.ToLower().Replace("`", "") == MACAddress.ToLower())
                            {
                                IsValid = true;
                                break;
                            }
                        }
                    }
                }
            }

            base.Setup();
        }
    }
}
namespace Se.AlteTec.License.RestrictionTypes
{
    /// <summary>
    /// Restriction - Licenses that has a date after which it will not be valid
    /// </summary>
    public class ValidToRestriction : Restriction
    {
        DateTime _validTo;

        /// <summary>
        /// Gets the to date after which the license is not valid
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DateTime ValidTo
        {
            get
            {
                return _validTo;
            }
        }

        /// <summary>
        /// Gets the ValidToString
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("validTo")]
        public string ValidToString
        {
            get
            {
                return ValidTo.ToString("yyyy-MM-dd HH:mm:ss");
            }
            set
            {
                // The exact 24-hour layout is required, and any other layout throws
                // FormatException. Sub-second parts are dropped, so SignData does not distinguish
                // times within the same second.
                this._validTo = DateTime.ParseExact(value, "yyyy-MM-dd HH:mm:ss", null);
            }
        }

        /// <summary>
        /// Gets the description of the restriction
        /// </summary>
        public override string Description
        {
            get
            {
                return "Permits usage until " + ValidToString;
            }
        }

        /// <summary>
        /// Gets the SignData
        /// WARNING: This data is used with the sign and hash value of the license
        /// Only supports immutable restrictions (attribute based string type restrictions)
        /// </summary>
        public override string SignData
        {
            get
            {
                return this.GetType().Name + ":" + ValidToString;
            }
        }
        /// <summary>
        /// Gets the license version required by this restriction
        /// </summary>
        public override int RequiredLicenseVersion
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Creates a new validTo restriction
        /// </summary>
        public ValidToRestriction()
        {
        }

        /// <summary>
        /// Creates a new validTo restriction
        /// </summary>
        /// <param name="date">Date after which the license is not valid</param>
        public ValidToRestriction(DateTime date)
        {
            this._validTo = date;
        }

        /// <summary>
        /// Overrides method
        /// </summary>
        protected override void InternalValidate()
        {
            // The comparison uses local time. The license still passes at the exact ValidTo
            // instant and fails only after it. There is no Setup override, so nothing is prepared
            // before this check.
            if (DateTime.Now > ValidTo)
            {
                throw new LicenseException("This license has expired. Was valid until " + ValidTo.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }
    }
}
