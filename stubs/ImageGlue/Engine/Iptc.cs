// Stand-in for WebSupergoo ImageGlue (not the real product): IPTC-NAA (IIM 4) information of JPEG files, read from
// and written into the Photoshop APP13 segment (resource 0x0404). The application record (2) is kept, its text as UTF-8.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace WebSupergoo.Drawing
{
	internal class IptcField
	{
		internal int DataSet;
		internal byte[] Data = new byte[0];

		internal string Text
		{
			get {
				if (Iptc.IsNumber(DataSet)) return Data.Length >= 2 ? ((Data[0] << 8) | Data[1]).ToString() : "";
				return Encoding.UTF8.GetString(Data);
			}
			set {
				string text = value == null ? "" : value;
				if (Iptc.IsNumber(DataSet)) {
					int number = int.Parse(text.Trim());
					Data = new byte[] {(byte)(number >> 8), (byte)number};
				} else {
					Data = Encoding.UTF8.GetBytes(text);
				}
			}
		}
	}

	internal class Iptc
	{
		// Names of the application record's datasets (IIM 4), as ImageGlue names them.
		private const string Names = "0:Record Version|3:Object Type Reference|4:Object Attribute Reference|5:Object Name|" +
			"7:Edit Status|8:Editorial Update|10:Urgency|12:Subject Reference|15:Category|20:Supplemental Category|" +
			"22:Fixture Identifier|25:Keyword|26:Content Location Code|27:Content Location Name|30:Release Date|" +
			"35:Release Time|37:Expiration Date|38:Expiration Time|40:Special Instructions|42:Action Advised|" +
			"45:Reference Service|47:Reference Date|50:Reference Number|55:Date Created|60:Time Created|" +
			"62:Digital Creation Date|63:Digital Creation Time|65:Originating Program|70:Program Version|75:Object Cycle|" +
			"80:Byline|85:Byline Title|90:City|92:Sub-location|95:Province-State|100:Country Code|101:Country Name|" +
			"103:Original Transmission Reference|105:Headline|110:Credit|115:Source|116:Copyright Notice|118:Contact|" +
			"120:Caption|121:Local Caption|122:Caption Writer|130:Image Type|131:Image Orientation|135:Language Identifier|" +
			"150:Audio Type|151:Audio Sampling Rate|152:Audio Sampling Resolution|153:Audio Duration|154:Audio Outcue|" +
			"200:ObjectData Preview File Format|201:ObjectData Preview File Format Version|202:ObjectData Preview Data";

		private static readonly byte[] Utf8Mark = new byte[] {0x1B, 0x25, 0x47};
		private static Dictionary<int, string> mNames;

		internal static string NameOf(int theDataSet)
		{
			string name;
			return NameTable().TryGetValue(theDataSet, out name) ? name : "2:" + theDataSet;
		}

		/// <summary>The dataset of a field given by name ("Caption"), as "2:120" or as "120"; -1 if unknown.</summary>
		internal static int DataSetOf(string theField)
		{
			string field = theField.Trim();
			if (field.StartsWith("2:")) field = field.Substring(2);
			int number;
			if (int.TryParse(field, out number)) return number;
			foreach (KeyValuePair<int, string> pair in NameTable()) {
				if (pair.Value.Equals(field, StringComparison.OrdinalIgnoreCase)) return pair.Key;
			}
			return -1;
		}

		internal static bool IsNumber(int theDataSet)
		{
			return theDataSet == 0 || theDataSet == 200 || theDataSet == 201;
		}

		private static Dictionary<int, string> NameTable()
		{
			if (mNames == null) {
				Dictionary<int, string> names = new Dictionary<int, string>();
				foreach (string entry in Names.Split('|')) {
					int colon = entry.IndexOf(':');
					names[int.Parse(entry.Substring(0, colon))] = entry.Substring(colon + 1);
				}
				mNames = names;
			}
			return mNames;
		}

		internal static List<IptcField> Read(byte[] d)
		{
			List<IptcField> fields = new List<IptcField>();
			bool utf8 = false;
			foreach (JpegSegment s in FileHeaders.JpegSegments(d)) {
				if (s.Marker != 0xED || !FileHeaders.StartsWith(d, s.DataStart, "Photoshop 3.0\0")) continue;
				int end = s.DataStart + s.DataLength;
				for (int i = s.DataStart + 14; i + 12 <= end && FileHeaders.StartsWith(d, i, "8BIM"); ) {
					int id = FileHeaders.U16(d, i + 4, false);
					int nameLength = (1 + d[i + 6] + 1) & ~1;
					int size = (int)FileHeaders.U32(d, i + 6 + nameLength, false);
					int at = i + 6 + nameLength + 4;
					if (size < 0 || at + size > end) break;
					if (id == 0x0404) {
						for (int k = at; k + 5 <= at + size && d[k] == 0x1C; ) {
							int record = d[k + 1], dataSet = d[k + 2], length = FileHeaders.U16(d, k + 3, false);
							k += 5;
							if ((length & 0x8000) != 0 || k + length > at + size) break;
							byte[] data = new byte[length];
							Array.Copy(d, k, data, 0, length);
							k += length;
							if (record == 1 && dataSet == 90) {
								utf8 = length == 3 && data[0] == 0x1B && data[1] == 0x25 && data[2] == 0x47;
							} else if (record == 2) {
								IptcField field = new IptcField();
								field.DataSet = dataSet;
								field.Data = data;
								fields.Add(field);
							}
						}
					}
					i = at + size + (size & 1);
				}
			}
			if (!utf8) {
				Encoding latin1 = Encoding.GetEncoding(28591);
				foreach (IptcField field in fields) {
					if (!IsNumber(field.DataSet) && field.DataSet != 202) field.Data = Encoding.UTF8.GetBytes(latin1.GetString(field.Data));
				}
			}
			return fields;
		}

		/// <summary>The JPEG data with the fields in place of its IPTC information; other Photoshop resources stay.</summary>
		internal static byte[] Embed(byte[] d, List<IptcField> theFields)
		{
			MemoryStream iim = new MemoryStream();
			WriteDataSet(iim, 1, 90, Utf8Mark);
			bool hasVersion = false;
			foreach (IptcField field in theFields) hasVersion |= field.DataSet == 0;
			if (!hasVersion) WriteDataSet(iim, 2, 0, new byte[] {0, 4});
			foreach (IptcField field in theFields) WriteDataSet(iim, 2, field.DataSet, field.Data);

			MemoryStream resources = new MemoryStream();
			List<JpegSegment> segments = FileHeaders.JpegSegments(d);
			foreach (JpegSegment s in segments) {
				if (s.Marker != 0xED || !FileHeaders.StartsWith(d, s.DataStart, "Photoshop 3.0\0")) continue;
				int end = s.DataStart + s.DataLength;
				for (int i = s.DataStart + 14; i + 12 <= end && FileHeaders.StartsWith(d, i, "8BIM"); ) {
					int nameLength = (1 + d[i + 6] + 1) & ~1;
					int size = (int)FileHeaders.U32(d, i + 6 + nameLength, false);
					int next = i + 6 + nameLength + 4 + size + (size & 1);
					if (size < 0 || next > end + 1) break;
					if (FileHeaders.U16(d, i + 4, false) != 0x0404) resources.Write(d, i, Math.Min(next, end) - i);
					i = next;
				}
			}
			byte[] block = iim.ToArray();
			resources.Write(Encoding.ASCII.GetBytes("8BIM"), 0, 4);
			resources.Write(new byte[] {0x04, 0x04, 0, 0}, 0, 4);
			resources.Write(new byte[] {(byte)(block.Length >> 24), (byte)(block.Length >> 16), (byte)(block.Length >> 8), (byte)block.Length}, 0, 4);
			resources.Write(block, 0, block.Length);
			if ((block.Length & 1) != 0) resources.WriteByte(0);

			byte[] payload = resources.ToArray();
			int segmentLength = 2 + 14 + payload.Length;
			if (segmentLength > 0xFFFF) throw new ArgumentException("The IPTC information is too large for a JPEG segment.");
			MemoryStream result = new MemoryStream();
			result.Write(d, 0, 2);
			bool written = false;
			foreach (JpegSegment s in segments) {
				if (!written && s.Marker != 0xE0 && s.Marker != 0xE1) {
					result.Write(new byte[] {0xFF, 0xED, (byte)(segmentLength >> 8), (byte)segmentLength}, 0, 4);
					result.Write(Encoding.ASCII.GetBytes("Photoshop 3.0\0"), 0, 14);
					result.Write(payload, 0, payload.Length);
					written = true;
				}
				if (s.Marker == 0xDA) {
					result.Write(d, s.Start, d.Length - s.Start);
				} else if (s.Marker != 0xED || !FileHeaders.StartsWith(d, s.DataStart, "Photoshop 3.0\0")) {
					result.Write(d, s.Start, s.DataStart + s.DataLength - s.Start);
				}
			}
			return result.ToArray();
		}

		private static void WriteDataSet(Stream theStream, int theRecord, int theDataSet, byte[] theData)
		{
			if (theData.Length > 0x7FFF) throw new ArgumentException("IPTC dataset " + theRecord + ":" + theDataSet + " is too long.");
			theStream.Write(new byte[] {0x1C, (byte)theRecord, (byte)theDataSet, (byte)(theData.Length >> 8), (byte)theData.Length}, 0, 5);
			theStream.Write(theData, 0, theData.Length);
		}
	}
}
