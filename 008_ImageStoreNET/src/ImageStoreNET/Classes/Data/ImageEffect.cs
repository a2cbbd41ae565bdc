/*
 * Holds a stored image effect as an id, a name, a "type, assembly" string and optional XML, and
 * builds the live IImageEffect on the first read of Effect. The getter splits the string, loads
 * the assembly and finds the type. It then creates an instance or deserializes Xml into one, and
 * caches it. Failures are rethrown as ApplicationException with the cause, except those from
 * creating an instance when Xml is empty.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using ImageStoreNET.Classes.Interfaces;
using ImageStoreNET.CMS;
using Se.AlteTec.Xml.Serialization;
using System.IO;

namespace ImageStoreNET.Classes.Data {
    public class ImageEffect {
        /// <summary>
        /// Cache for Effect: null until the getter builds an effect, and never reset, so later
        /// changes to Type or Xml are not picked up.
        /// </summary>
        private IImageEffect _effect;

        public int EffectId { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Xml { get; set; }

        public IImageEffect Effect {
            get
            {
                if (this._effect == null) {
                    // With no type, null is returned without caching, so this check runs again on
                    // each read.
                    if (string.IsNullOrEmpty(this.Type)) {
                        return null;
                    }
                    // Splits at the first comma and trims the type: "Ns.Blur , Effects" gives type
                    // "Ns.Blur" and assembly "Effects". A string with no comma fails to match.
                    Match match = Regex.Match(this.Type, @"^\s*(?<type>.+?)\s*,\s*(?<assembly>.+)\s*$");
                    if (!match.Success) {
                        throw new ApplicationException(string.Format("Cannot parse effect type {0}. Not on the format type, assembly.", this.Type));
                    }

                    var assemblyName = match.Groups["assembly"].Value;
                    var assemblyType = match.Groups["type"].Value;
                    Assembly assembly;
                    try {
                        // Load takes an assembly display name, so the assembly part may carry
                        // Culture or PublicKeyToken as well as a simple name.
                        assembly = Assembly.Load(assemblyName);
                    }
                    catch (Exception e) {
                        throw new ApplicationException(string.Format("Unable to load assembly {0}", assemblyName), e);
                    }

                    Type type;
                    // Built once so that a throwing GetType and a null result report the same
                    // text.
                    var message = string.Format("Unable to load type {0} from assembly {1}", assemblyType, assembly.FullName);
                    try {
                        type = assembly.GetType(assemblyType);
                    }
                    catch (Exception e) {
                        throw new ApplicationException(message, e);
                    }
                    // Assembly.GetType(string) returns null rather than throwing when the type is
                    // absent.
                    if (type == null) {
                        throw new ApplicationException(message);
                    }

                    // Needs a public parameterless constructor. A failure here from Activator is
                    // not wrapped in ApplicationException.
                    if (string.IsNullOrEmpty(this.Xml)) {
                        this._effect = Activator.CreateInstance(type) as IImageEffect;
                    }
                    else {
                        try
                        {
                            // The Xml must be the XmlSerializer form of this same type, root
                            // element included.
                            XmlSerializer xs = XmlSerializerUtil.GetSerializer(type);
                            this._effect = xs.Deserialize(new StringReader(this.Xml)) as IImageEffect;
                        }
                        catch (Exception e)
                        {
                            throw new ApplicationException(string.Format("Error deserializing xml for type {0} in effect {1}", type.FullName, this.EffectId), e);
                        }
                    }
                    // Reached when the built object is not an IImageEffect, since the as casts
                    // then yield null.
                    if (this._effect == null) {
                        throw new ApplicationException(string.Format("The type {0} in assembly {1} is not implementing type {2}", type.FullName, assembly.FullName, typeof(IImageEffect).FullName));
                    }
                }
                return this._effect;
            }
        }

        /// <summary>
        /// Compares only the four stored values and ignores the cached effect, whether or not
        /// either side has built it.
        /// </summary>
        public override bool Equals(object obj)
        {
            ImageEffect effect = obj as ImageEffect;
            if (effect == null) {
                return false;
            }
            return ((((effect.EffectId == this.EffectId) && (effect.Name == this.Name)) && (effect.Type == this.Type)) && (effect.Xml == this.Xml));
        }

        public override int GetHashCode()
        {
            // Hashes the same four values Equals compares, so equal objects hash alike. A null
            // Name or Type formats as empty, so null and "" hash the same though Equals tells them
            // apart.
            return string.Format("{0}, {1}, {2}, {3}", new object[] { this.EffectId, this.Name, this.Type, this.Xml }).GetHashCode();
        }
    }
}
