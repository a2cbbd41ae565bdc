/*
 * Unit tests for the shared helper library, all run in memory except for one temporary zip file.
 * Each test builds its input inline and asserts the exact output, so the expected strings also
 * show each format: binding expressions, SQL text, key/value strings, URLs, token lists, zip
 * entries and HTML tags. Parsers are checked both for what they read and for how they treat empty,
 * missing or unreadable input.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using Se.AlteTec;
using Se.AlteTec.Data;
using Se.AlteTec.IO.Compress;
using Se.AlteTec.IO.Compress.Checksums;
using Se.AlteTec.IO.Compress.Zip;
using Se.AlteTec.Text;
using Se.AlteTec.Web.HTMLElements;
using Se.AlteTec.Web.MILHtml;
using Xunit;

namespace ImageVault.Tests
{
	public class MakerLibraryTests
	{
		/// <summary>
		/// Album gives BindEvaluator a fixed property value to bind to.
		/// </summary>
		public class Album
		{
			public string Name { get { return "Summer"; } }
			public Album Parent { get { return null; } }
		}

		[Fact]
		public void BindEvaluatorFillsPropertiesAndTableValues()
		{
			// The <%#Name%> expression is replaced by the object's property value, and the rest of
			// the text is kept.
			Assert.Equal("Album Summer", BindEvaluator.Eval("Album <%#Name%>", new Album()));
			Assert.Equal("Summer", BindEvaluator.GetValue("Name", new Album()));
			HashtableString data = HashtableString.Parse("title=Sea", "=", ",");
			Assert.Equal("Image: Sea", BindEvaluator.Eval("Image: <%#title%>", data));
			Assert.Equal("Sea", BindEvaluator.GetValue("title", data));
			// GetValue also evaluates a method call, here returning the object's Type.
			Assert.Equal(typeof(Album), BindEvaluator.GetValue("GetType()", new Album()));
			// An unknown member does not throw; the result text contains "Missing not found".
			Assert.Contains("Missing not found", BindEvaluator.Eval("<%#Missing%>", new Album()));
		}

		[Fact]
		public void SqlUtilReadsNullsAsTheCallerAsks()
		{
			DataTable table = new DataTable();
			table.Columns.Add("Name", typeof(string));
			table.Columns.Add("Count", typeof(int));
			// The first row is all DBNull and the second holds values, so each getter is tried on
			// null and on real data.
			table.Rows.Add(DBNull.Value, DBNull.Value);
			table.Rows.Add("Sea", 3);
			SqlUtil sqlUtil = new SqlUtil(table.CreateDataReader());
			Assert.True(sqlUtil.Read());
			Assert.Null(sqlUtil.GetString("Name"));
			// With a default given, DBNull reads back as that default (-1) instead of throwing.
			Assert.Equal(-1, sqlUtil.GetInt32("Count", -1));
			Assert.True(sqlUtil.GetNullableDateTime("Count").IsNull);
			Assert.True(sqlUtil.Read());
			Assert.Equal("Sea", sqlUtil.GetString("Name"));
			Assert.Equal(3, sqlUtil.GetInt32("Count"));
			Assert.False(sqlUtil.Read());
		}

		[Fact]
		public void SqlUtilEncodesTextAndDatesForInlineSql()
		{
			Assert.Equal("O''Brien''s", SqlUtil.SqlEncode("O'Brien's"));
			DateTime date = new DateTime(2008, 3, 9, 14, 5, 6, 7);
			// Style 112 gives 'yyyymmdd' and drops the time; style 121 keeps the time down to
			// milliseconds, here .007.
			Assert.Equal("CONVERT(datetime,'20080309',112)", SqlUtil.SqlEncodeDateTime(date, false));
			Assert.Equal("CONVERT(datetime,'2008-03-09 14:05:06.007',121)", SqlUtil.SqlEncodeDateTime(date, true));
		}

		#region Parsing

		[Fact]
		public void HashtableStringParsesDecodesAndWritesPairs()
		{
			// "_" splits key from value and "/" splits pairs, and each value is URL-decoded.
			// "12_a%20b" becomes key "12" with value "a b", and the trailing "/" adds no pair.
			HashtableString table = HashtableString.Parse("12_a%20b/id_7/", "_", "/", new CoderDelegate(System.Web.HttpUtility.UrlDecode));
			Assert.Equal("a b", table["12"]);
			Assert.Equal("7", table["id"]);
			Assert.Null(table["missing"]);
			// The two-argument indexer returns the given default instead of null for a missing
			// key.
			Assert.Equal("none", table["missing", "none"]);
			Assert.Equal("id=7", HashtableString.Parse("id=7", "=", ",").ToString("=", ","));
		}

		[Fact]
		public void ParameterStringReadsNamesWithoutCaseAndGivesDefaults()
		{
			// Names are matched without case and the space after ";" is dropped. The empty
			// "opacity=" value counts as missing, so the default "100" is returned.
			ParameterString ps = new ParameterString("imagePath=~/mask.gif; Scope=ImageList;opacity=");
			Assert.Equal("~/mask.gif", ps["imagepath"]);
			Assert.Equal("ImageList", ps["scope"]);
			Assert.Null(ps["operation"]);
			Assert.Equal("white", ps["backgroundcolor", "white"]);
			Assert.Equal("100", ps["opacity", "100"]);
		}

		[Fact]
		public void NullableDateTimeIsNullForEmptyOrUnreadableText()
		{
			Assert.True(NullableDateTime.Parse(null).IsNull);
			Assert.True(NullableDateTime.Parse("not a date").IsNull);
			// An empty string gives a null date, which formats as "".
			Assert.Equal("", NullableDateTime.Parse("").ToString("yyyy-MM-dd"));
			NullableDateTime date = NullableDateTime.Parse("2008-03-09");
			Assert.False(date.IsNull);
			Assert.Equal(new DateTime(2008, 3, 9), date.DateTime);
			Assert.Equal("2008-03-09", date.ToString("yyyy-MM-dd"));
			// A default-constructed value is null, and reading its DateTime throws.
			Assert.Throws<InvalidOperationException>(() => new NullableDateTime().DateTime);
		}

		#endregion

		#region URL parameters

		[Fact]
		public void UriUtilSetsRemovesAndMergesParameters()
		{
			UriUtil current = new UriUtil("ShowImages.aspx?albumId=3&deleteImage=1&imageId=9&action=del");
			// Setting a parameter to null removes it. Names match without case, so "imageid"
			// removes imageId.
			current["deleteImage"] = null;
			current["action"] = null;
			current["imageid"] = null;
			UriUtil wanted = new UriUtil("ShowImages.aspx");
			wanted["albumId"] = "5";
			wanted["ReturnValues"] = "a b&c";
			// With false, existing parameters win: albumId stays 3, and only ReturnValues is
			// added, encoded as "a+b%26c".
			current.MergeParameters(wanted, false);
			Assert.Equal("ShowImages.aspx?albumId=3&ReturnValues=a+b%26c", current.ToString());
			// With true, the wanted values overwrite, so albumId becomes 5, read back here through
			// an upper-case name.
			current.MergeParameters(wanted, true);
			Assert.Equal("5", current["ALBUMID"]);
			Assert.Equal("a b&c", new UriUtil(current.ToString())["ReturnValues"]);
			Assert.Equal("ShowImages.aspx", current.VirtualUrl.Path);
			Assert.Equal("/mirror/", UriUtil.EnsureSlashAtEnd("/mirror"));
		}

		#endregion

		#region Tokenizing

		[Fact]
		public void TokenizerSplitsOutsideQuotesAndBrackets()
		{
			StringTokenizerFactory factory = new StringTokenizerFactory();
			// Spaces around tokens are trimmed, and a trailing separator yields a final empty
			// token.
			Assert.Equal(new string[] { "12", "7", "" }, factory.Tokenize("12, 7,", new string[] { "," }).Split());
			// Separators inside quotes or parentheses do not split, and the quotes stay part of
			// the token.
			Assert.Equal(new string[] { "a", "'b,c'", "f(1,2)" }, factory.Tokenize("a,'b,c',f(1,2)", new string[] { "," }).Split());
			Assert.Equal(new string[] { "x", "y" }, factory.Tokenize("x;;y", new string[] { ";;" }).Split());
			Assert.Empty(factory.Tokenize("", new string[] { "," }).Split());
		}

		#endregion

		#region Zip

		[Fact]
		public void ZipRoundTripKeepsEntriesAndContent()
		{
			string zipPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
			byte[] html = Encoding.UTF8.GetBytes("<html>order 1</html>");
			byte[] image = new byte[5000];
			new Random(1).NextBytes(image);
			try
			{
				ZipOutputStream output = new ZipOutputStream(File.Create(zipPath));
				output.SetLevel(ZipCompressLevels.BestCompression);
				Crc32 crc = new Crc32();
				foreach (byte[] buffer in new byte[][] { image, html })
				{
					// The name is given with a backslash but read back as "images/photo.jpg",
					// because zip entry names use forward slashes.
					ZipEntry entry = new ZipEntry(buffer == html ? "indexFile.html" : "images\\photo.jpg");
					entry.DateTime = DateTime.Now;
					// Size and CRC are set before PutNextEntry. Reset makes each CRC cover only
					// its own buffer.
					entry.Size = buffer.Length;
					crc.Reset();
					crc.Update(buffer);
					entry.Crc = crc.Value;
					output.PutNextEntry(entry);
					output.Write(buffer, 0, buffer.Length);
				}
				// Finish completes the archive after the last entry, and Close then closes the
				// file stream so ZipFile can open it.
				output.Finish();
				output.Close();

				ZipFile zip = new ZipFile(zipPath);
				Assert.Null(zip.GetEntry("missing.jpg"));
				Assert.Equal(image, ReadAll(zip.GetInputStream(zip.GetEntry("images/photo.jpg"))));
				Assert.Equal(html, ReadAll(zip.GetInputStream(zip.GetEntry("indexFile.html"))));
			}
			finally
			{
				File.Delete(zipPath);
			}
		}

		static byte[] ReadAll(Stream stream)
		{
			MemoryStream memory = new MemoryStream();
			stream.CopyTo(memory);
			// The stream is closed after copying, so callers may pass entry streams without
			// disposing of them.
			stream.Close();
			return memory.ToArray();
		}

		#endregion

		#region HTML

		[Fact]
		public void ImageTagsAreFoundAndRewrittenLeavingTheRestAsItWas()
		{
			// The input mixes tag and attribute case, an unquoted attribute, an entity and a
			// self-closed tag in single quotes, and must survive parsing unchanged.
			string html = "<p class=Intro>Text &amp; <IMG SRC=\"/ImageVaultHandler.aspx?id=1&amp;w=10\" style=\"WIDTH: 120px; height:80px\"></p>\r\n<div><b><img src='b.gif' alt=\"B\"/></b></div>";
			HtmlParser parser = new HtmlDomainTreeParser();
			HtmlDocument document = parser.Parse(html);
			Assert.Equal(html, document.HTML);
			HtmlNodeCollection images = document.Nodes.FindByName("img", true);
			Assert.Equal(2, images.Count);
			// A non-recursive search finds nothing, because both img tags are nested inside other
			// elements.
			Assert.Empty(document.Nodes.FindByName("img", false));

			HtmlElement first = (HtmlElement)images[0];
			// Attribute values are read entity-decoded, so &amp; comes back as &.
			Assert.Equal("/ImageVaultHandler.aspx?id=1&w=10", first.Attributes["src"].Value);
			// Attribute names match without case. The style text is lower-cased before parsing,
			// since it mixes "WIDTH" and "height".
			BeldaviaHTMLStyleList style = BeldaviaHTMLStyleList.Parse(first.Attributes["STYLE"].Value.ToLower());
			Assert.Equal("120px", style.GetValueByName("width"));
			Assert.Equal("80px", style.GetValueByName("height"));
			// The size is given only in the style, not as a width attribute.
			Assert.Null(first.Attributes["width"]);

			first.Attributes["src"].Value = "/ImageVaultHandler.aspx?id=1&w=120&h=80";
			// Setting a value rewrites only that attribute, encoding & as &amp;, and the rest of
			// the HTML stays byte for byte the same.
			Assert.Equal(html.Replace("id=1&amp;w=10", "id=1&amp;w=120&amp;h=80"), document.HTML);
			Assert.Contains("b.gif", images[1].ToString());
		}

		[Fact]
		public void HtmlElementsWriteTheirTags()
		{
			BeldaviaHTMLImage image = new BeldaviaHTMLImage();
			image.Src = "/img.aspx?id=1&w=2";
			image.Alt = "A \"quote\"";
			image.Attributes.Add("class", "photo");
			image.Style.Add("border", "0");
			// Attributes are written in the order src, alt, added attributes, then style, with &
			// and quotes escaped.
			Assert.Equal("<img src=\"/img.aspx?id=1&amp;w=2\" alt=\"A &quot;quote&quot;\" class=\"photo\" style=\"border:0\">", image.Tag);
			MeridiumHTMLInput input = new MeridiumHTMLInput(InputTypes.CheckBox);
			input.Name = "cat";
			input.Value = "4";
			input.Checked = true;
			// A checked input is written as checked="checked".
			Assert.Equal("<input type=\"checkbox\" name=\"cat\" value=\"4\" checked=\"checked\">", input.Tag);
		}

		#endregion
	}
}
