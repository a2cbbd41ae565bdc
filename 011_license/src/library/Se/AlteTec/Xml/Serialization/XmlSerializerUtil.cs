/*
 * Keeps one XmlSerializer per type in a static Hashtable that all threads share.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace Se.AlteTec.Xml.Serialization
{
	public class XmlSerializerUtil
	{
		static Hashtable _serializers = new Hashtable();

		private XmlSerializerUtil() {}

		/// <summary>
		/// An XmlSerializer for type, made once and then kept.
		/// </summary>
		public static XmlSerializer GetSerializer(Type type)
		{
			// The lookup and the insert run under one lock, so two threads never both build a
			// serializer for the same type.
			lock (_serializers.SyncRoot)
			{
				XmlSerializer serializer = (XmlSerializer)_serializers[type];
				if (serializer == null)
				{
					serializer = new XmlSerializer(type);
					_serializers[type] = serializer;
				}
				return serializer;
			}
		}
	}
}
