/*
 * Runs the imaging wrapper types against real files. Each test draws a small two-colour bitmap
 * into a temporary folder that belongs to that test instance, then passes it through Graphic,
 * Canvas, XRect, ImageCopy or the IPTC list. It checks formats, sizes and sampled pixel colours.
 * xUnit builds a new instance for every test, so the constructor makes a fresh folder and Dispose
 * removes it with everything written there. The settings test only writes values through the
 * interfaceNET static calls and reads them back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using IGSettings;
using WebSupergoo.ImageGlue5;
using WebSupergoo.ImageGlue5.GDIPlus;
using Xunit;

namespace ImageVault.Tests
{
	public class ImagingTests : IDisposable
	{
		/// <summary>
		/// The GUID suffix gives each instance its own folder, so tests run in parallel do not
		/// write over each other's files.
		/// </summary>
		private string mFolder = Path.Combine(Path.GetTempPath(), "ImagingTests-" + Guid.NewGuid().ToString("N"));

		public ImagingTests()
		{
			Directory.CreateDirectory(mFolder);
		}

		public void Dispose()
		{
			// The delete is recursive because tests leave their source and result images in the
			// folder.
			Directory.Delete(mFolder, true);
		}

		/// <summary>A 200x100 image at 72 dpi: red on the left half, white on the right.</summary>
		private string MakeImage(string name, ImageFormat format)
		{
			string path = Path.Combine(mFolder, name);
			// The left half (x 0 to 99) is red and the right half (x 100 to 199) is white. Tests
			// sample well inside a half, so resampling near the border cannot change the result.
			using (Bitmap bitmap = new Bitmap(200, 100)) {
				using (Graphics g = Graphics.FromImage(bitmap)) {
					g.Clear(Color.White);
					g.FillRectangle(Brushes.Red, 0, 0, 100, 100);
				}
				// Fixing the source at 72 dpi means the 150 dpi checked later can only come from
				// the save options.
				bitmap.SetResolution(72, 72);
				bitmap.Save(path, format);
			}
			return path;
		}

		private static void AssertNear(Color expected, Color actual)
		{
			// Each channel may differ by at most 15, because JPEG compression and scaling shift
			// colours a little and an exact match would fail.
			Assert.True(Math.Abs(expected.R - actual.R) < 16 && Math.Abs(expected.G - actual.G) < 16 && Math.Abs(expected.B - actual.B) < 16,
				"expected " + expected + ", was " + actual);
		}

		[Fact]
		public void ImageGlue5WrapperReadsResizesAndSavesAnImage()
		{
			string source = MakeImage("source.png", ImageFormat.Png);
			Graphic graphic = new Graphic();
			graphic.SetFile(source);
			Assert.Equal("PNG", graphic.Format);
			// Frames are indexed from 1, so graphic[1] is the only frame when Count is 1.
			Assert.Equal(1, graphic.Count);
			Assert.Equal(200, graphic[1].Width);
			Assert.Equal("0,0,200,100", graphic[1].Rectangle);

			Canvas canvas = new Canvas();
			canvas.Width = 100;
			canvas.Height = 50;
			// The option string is built from the canvas's own size, giving "size=100,50". This
			// halves the 200x100 source and keeps its 2:1 shape.
			canvas.DrawFile(source, "size=" + canvas.Width + "," + canvas.Height);
			string target = Path.Combine(mFolder, "small.jpg");
			// The output is JPEG because of the .jpg extension, as the Format check on the reread
			// file confirms. The option string carries the quality and the 150 dpi resolution.
			canvas.SaveAs(target, "Quality=90 HRes=150 VRes=150");
			canvas.Dispose();

			Graphic result = new Graphic();
			result.SetFile(target);
			Assert.Equal("JPEG", result.Format);
			Assert.Equal(100, result[1].Width);
			Assert.Equal(50, result[1].Height);
			Assert.Equal(150, result[1].Resolution);
			Assert.Equal("RGB", result[1].ColorSpace);
			using (Bitmap saved = new Bitmap(target)) {
				// After halving, the red/white border sits at x=50, so the samples at x=20 and
				// x=80 are 30 pixels to either side of it.
				AssertNear(Color.Red, saved.GetPixel(20, 25));
				AssertNear(Color.White, saved.GetPixel(80, 25));
			}
		}

		[Fact]
		public void ImageGlue5WrapperCropsFlipsAndCopiesBitmaps()
		{
			string source = MakeImage("source.bmp", ImageFormat.Bmp);
			Canvas crop = new Canvas();
			crop.Width = 40;
			crop.Height = 20;
			XRect rect = new XRect();
			// The rectangle from (90,10) to (130,30) is 40x20, the crop canvas's size, and it
			// crosses the source's red/white border at x=100.
			rect.Rectangle = Rectangle.FromLTRB(90, 10, 130, 30);
			Assert.Equal("90,10,130,30", rect.String);
			// pos=-90,-10 shifts the file so the rectangle's corner lands at the canvas origin.
			// Source x=100 then falls at canvas x=10, so x=5 is red and x=35 is white.
			crop.DrawFile(source, "pos=-90,-10 SrcRect=" + rect.String);
			crop.Depth = "millions";
			using (Bitmap copy = ImageCopy.MakeBitmap(crop)) {
				Assert.Equal(new Size(40, 20), copy.Size);
				AssertNear(Color.Red, copy.GetPixel(5, 10));
				AssertNear(Color.White, copy.GetPixel(35, 10));
				// The bitmap is converted back to a canvas, which must keep the width and the
				// pixel colours.
				Canvas back = ImageCopy.MakeCanvas(copy);
				Assert.Equal(40, back.Width);
				AssertNear(Color.Red, back.GetColor(new Point(5, 10)));
			}

			Canvas mirror = new Canvas();
			// scale=-1,1 mirrors the image horizontally. The canvas takes the file's 200-pixel
			// width, and red moves to the right half (x=180) while white is at x=20.
			mirror.DrawFile(source, "scale=-1,1 pin=0,0");
			Assert.Equal(200, mirror.Width);
			AssertNear(Color.White, mirror.GetColor(new Point(20, 50)));
			AssertNear(Color.Red, mirror.GetColor(new Point(180, 50)));

			// The editor's grey-scale tool asks for the palette 'grayscale' (DataFactory.ReduceImageColors)
			mirror.ReduceColors("grayscale", 256, true);
			// After grey-scale reduction the red pixel must have equal channels and be darker than
			// mid-grey, while white stays white.
			Color grey = mirror.GetColor(new Point(180, 50));
			Assert.True(grey.R == grey.G && grey.G == grey.B && grey.R < 128, "not dark grey: " + grey);
			AssertNear(Color.White, mirror.GetColor(new Point(20, 50)));
		}

		[Fact]
		public void ImageGlue5WrapperWritesAndReadsIptc()
		{
			string photo = MakeImage("photo.jpg", ImageFormat.Jpeg);
			Graphic graphic = new Graphic();
			graphic.IPTC.Add("Caption", true).Text = "Sjön i gryning";
			graphic.IPTC.Add("Keyword", false).Text = "lake";
			graphic.IPTC.Add("Keyword", false).Text = "dawn";
			// Embed writes the three items into the JPEG made above; the later reread checks that
			// the width of 200 is unchanged.
			graphic.IPTC.Embed(photo);

			Graphic read = new Graphic();
			// This is set before SetFile, the call that reads the file and its metadata.
			read.ReadIPTC = true;
			read.SetFile(photo);
			Assert.Equal("JPEG", read.Format);
			Assert.Equal(200, read[1].Width);
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (Graphic.IPTCItem item in read.IPTC) {
				// Repeated names are joined with ";" in the order read, so the two Keyword items
				// become "lake;dawn" and the add order survives the round trip.
				fields[item.Name] = fields.ContainsKey(item.Name) ? fields[item.Name] + ";" + item.Text : item.Text;
			}
			Assert.Equal("Sjön i gryning", fields["Caption"]);
			Assert.Equal("lake;dawn", fields["Keyword"]);
		}

		[Fact]
		public void ImageGlue6SettingsAreSetAndReadBack()
		{
			// These settings are static, process-wide values: every put is followed by a get of
			// the same setting, with no file involved.
			interfaceNET.NSettings_put_License("IG6-Lïcense-42");
			interfaceNET.NSettings_put_MaxSize(8000);
			interfaceNET.NSettings_put_LogErrors(true);
			interfaceNET.NSettings_put_VetJPEGs(false);
			interfaceNET.NSettings_put_LogDirectory("/var/log/imageglue");
			Assert.Equal("IG6-Lïcense-42", interfaceNET.NSettings_get_License());
			Assert.Equal(8000, interfaceNET.NSettings_get_MaxSize());
			Assert.True(interfaceNET.NSettings_get_LogErrors());
			Assert.False(interfaceNET.NSettings_get_VetJPEGs());
			Assert.Equal("/var/log/imageglue", interfaceNET.NSettings_get_LogDirectory());
		}
	}
}
