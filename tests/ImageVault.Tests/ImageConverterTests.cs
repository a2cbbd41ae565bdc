/*
 * Drives ImageConverter directly on small images drawn into a temporary folder, without the
 * database: conversion into formats, editor manipulations, effects loaded by type name, and IPTC
 * and Exif metadata. Every source is 400x200, red on the left half and white on the right, so the
 * expected colour at a pixel follows from where it lands after scaling, cropping or rotating.
 * Colours are compared with AssertNear because JPEG and resampling shift them slightly, while
 * alpha is compared exactly. xUnit makes a new instance for each test, so each test gets its own
 * folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using QuasaRo.ImageEffects;
using Se.AlteTec.Xml;
using Xunit;

namespace ImageVault.Tests
{
	/// <summary>007's ImageConverter on generated images: conversion, 001's effects, manipulation, IPTC and Exif.</summary>
	public class ImageConverterTests : IDisposable
	{
		/// <summary>
		/// Unique per instance, so tests never share files.
		/// </summary>
		private string mFolder = Path.Combine(Path.GetTempPath(), "ImageConverterTests-" + Guid.NewGuid().ToString("N"));
		private ImageConverterService.ImageConverter mConverter = new ImageConverterService.ImageConverter();

		public ImageConverterTests()
		{
			Directory.CreateDirectory(mFolder);
		}

		public void Dispose()
		{
			Directory.Delete(mFolder, true);
		}

		/// <summary>A 400x200 image at 72 dpi: red on the left half, white on the right.</summary>
		private string MakeImage(string name, ImageFormat format)
		{
			string path = Path.Combine(mFolder, name);
			using (Bitmap bitmap = new Bitmap(400, 200)) {
				using (Graphics g = Graphics.FromImage(bitmap)) {
					g.Clear(Color.White);
					g.FillRectangle(Brushes.Red, 0, 0, 200, 200);
				}
				// At 72 dpi, a different resolution read back after conversion must come from the
				// format.
				bitmap.SetResolution(72, 72);
				bitmap.Save(path, format);
			}
			return path;
		}

		private static Color PixelOf(string path, int x, int y)
		{
			using (Bitmap bitmap = new Bitmap(path)) {
				return bitmap.GetPixel(x, y);
			}
		}

		private static Size SizeOf(string path)
		{
			using (Bitmap bitmap = new Bitmap(path)) {
				return bitmap.Size;
			}
		}

		private static void AssertNear(Color expected, Color actual)
		{
			// Each channel may be off by up to 23, enough for JPEG compression and resampling near
			// the red and white edge; alpha is not compared.
			Assert.True(Math.Abs(expected.R - actual.R) < 24 && Math.Abs(expected.G - actual.G) < 24 && Math.Abs(expected.B - actual.B) < 24,
				"expected " + expected + ", was " + actual);
		}

		#region Conversion

		[Fact]
		public void ConvertsIntoAFormatAndReadsItsFormatInformation()
		{
			string source = MakeImage("source.png", ImageFormat.Png);
			// The 400x200 source is expected to come out 100x50, keeping its 2:1 ratio.
			ConversionFormat format = new ConversionFormat(1, "Thumbnail", ConversionFormatTypes.Jpeg, 100, 100, 150, true, false, false, null, 90, 0);

			string converted = mConverter.ConvertImage(format, source, Path.Combine(mFolder, "converted.jpg"), ImageScopes.None);

			Assert.Equal(Path.Combine(mFolder, "converted.jpg"), converted);
			DataObjectFormatInformation info = mConverter.LoadDataObjectFormatInformation(converted);
			Assert.Equal("JPEG", info.Format);
			Assert.Equal(100, info.Width);
			Assert.Equal(50, info.Height);
			Assert.Equal(150, info.Resolution);
			Assert.Equal("RGB", info.ColorSpace);
			Assert.Equal(".jpg", info.Extension);
			Assert.True(info.Drawable);
			// FileSize is the size in bytes of the converted file on disk.
			Assert.Equal(new FileInfo(converted).Length, info.FileSize);
			Assert.Equal("JPEG", mConverter.GetImageGlueFormat(converted));
			// Red covers columns 0-49 of the 100-pixel-wide result, so x 20 is red and x 80 is
			// white.
			AssertNear(Color.Red, PixelOf(converted, 20, 25));
			AssertNear(Color.White, PixelOf(converted, 80, 25));
		}

		[Fact]
		public void ConvertsToAnAspectRatioWithUnsharpMaskAndTheFormatsEffects()
		{
			string source = MakeImage("source.jpg", ImageFormat.Jpeg);
			// Unlike the first format, this one gives exactly 80x80 from the 2:1 source, so part
			// of the image is cut away.
			ConversionFormat format = new ConversionFormat(2, "Square", ConversionFormatTypes.Png, 80, 80, 72, false, true, false, null, 90, 1m);
			ImageEffect grayScale = new ImageEffect();
			grayScale.Type = "QuasaRo.ImageEffects.GrayScale, QuasaRo.ImageEffects";
			AlphaMaskEffect alphaMask = new AlphaMaskEffect();
			alphaMask.MaskImage = MakeMask();
			ImageEffect corners = new ImageEffect();
			corners.Type = "QuasaRo.ImageEffects.AlphaMaskEffect, QuasaRo.ImageEffects";
			corners.Xml = ToXml(alphaMask);
			// The effects run in list order: grey first, then the alpha mask, whose settings
			// travel as the XML of an AlphaMaskEffect.
			format.ImageEffects = new List<ImageEffect>(new ImageEffect[] { grayScale, corners });

			string converted = mConverter.ConvertImage(format, source, Path.Combine(mFolder, "square.png"), ImageScopes.Default);

			DataObjectFormatInformation info = mConverter.LoadDataObjectFormatInformation(converted);
			Assert.Equal("PNG", info.Format);
			Assert.Equal(80, info.Width);
			Assert.Equal(80, info.Height);
			// The centre of the image, made grey: red (luminance 76) on the left, white on the right.
			AssertNear(Color.FromArgb(76, 76, 76), PixelOf(converted, 15, 40));
			// A centred 200x200 square of the source, columns 100-300, scaled to 80 puts red at
			// 0-39 and white at 40-79, matching x 15 and x 65.
			AssertNear(Color.White, PixelOf(converted, 65, 40));
			// The alpha mask's corners stay transparent in the png.
			Assert.Equal(0, PixelOf(converted, 2, 2).A);
			// (2,2) and (77,77) fall in the transparent border of the mask's top-left and
			// bottom-right quarters.
			Assert.Equal(0, PixelOf(converted, 77, 77).A);
		}

		[Fact]
		public void ManipulatesAsTheEditorsAsk()
		{
			string source = MakeImage("source.gif", ImageFormat.Gif);

			// The crop box, 150-250 by 0-100, straddles the red and white edge at 200; scaled from
			// 100x100 to 50x50, red takes columns 0-24 and white 25-49.
			string cropped = mConverter.ImageManipulation("SCALEANDCROP", "X1=150,Y1=0,X2=250,Y2=100,W=50,H=50,Quality=100", source, Path.Combine(mFolder, "cropped.gif"), ImageScopes.None);
			Assert.Equal(new Size(50, 50), SizeOf(cropped));
			AssertNear(Color.Red, PixelOf(cropped, 10, 25));
			AssertNear(Color.White, PixelOf(cropped, 40, 25));

			// Crop-and-zoom then converts the crop into a format, into the file it names after the crop.
			ConversionFormat format = new ConversionFormat(1, "Zoomed", ConversionFormatTypes.Jpeg, 25, 25, 72, true, false, false, null, 90, 0);
			// The returned path is the one passed in, even though it ends in .gif and the format
			// is JPEG.
			Assert.Equal(Path.Combine(mFolder, "zoomed.gif"), mConverter.ConvertImage(format, cropped, Path.Combine(mFolder, "zoomed.gif"), ImageScopes.None));
			// The 50x50 crop fills 25x25 exactly, since both are square.
			Assert.Equal(new Size(25, 25), SizeOf(Path.Combine(mFolder, "zoomed.gif")));

			string rotated = mConverter.ImageManipulation("ROTATE", "Angle=90", source, Path.Combine(mFolder, "rotated.gif"), ImageScopes.None);
			// A quarter turn swaps the sides to 200x400. The red left half ends at the top, so the
			// turn is clockwise.
			Assert.Equal(new Size(200, 400), SizeOf(rotated));
			AssertNear(Color.Red, PixelOf(rotated, 100, 20));
			AssertNear(Color.White, PixelOf(rotated, 100, 380));
		}

		#endregion

		#region 001's effects

		/// <summary>A 40x40 PNG mask: transparent but for an opaque black square in its middle.</summary>
		private static Bitmap MakeMask()
		{
			// 32-bit ARGB keeps the cleared background transparent; the black square covers 10-29
			// on both axes.
			Bitmap mask = new Bitmap(40, 40, PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(mask)) {
				g.Clear(Color.Transparent);
				g.FillRectangle(Brushes.Black, 10, 10, 20, 20);
			}
			return mask;
		}

		private static string ToXml(object effect)
		{
			// The effect is named only by its type string, so its settings reach ApplyImageEffect
			// and ImageEffect.Xml as this XML.
			StringBuilder xml = new StringBuilder();
			using (StringWriter writer = new StringWriter(xml)) {
				new XmlSerializer(effect.GetType()).Serialize(writer, effect);
			}
			return xml.ToString();
		}

		[Fact]
		public void GrayScaleEffectMakesTheImageGrey()
		{
			string source = MakeImage("source.jpg", ImageFormat.Jpeg);

			// GrayScale gets no settings, so null is passed as its XML.
			string result = mConverter.ApplyImageEffect("QuasaRo.ImageEffects.GrayScale, QuasaRo.ImageEffects", null, source, Path.Combine(mFolder, "grey.jpg"));

			Assert.Equal(Path.Combine(mFolder, "grey.jpg"), result);
			// (50,100) was red, so its grey is about 76 on every channel.
			AssertNear(Color.FromArgb(76, 76, 76), PixelOf(result, 50, 100));
			AssertNear(Color.White, PixelOf(result, 350, 100));
		}

		[Fact]
		public void WatermarkEffectBlendsTheMaskIntoTheMiddle()
		{
			string source = MakeImage("source.png", ImageFormat.Png);
			WatermarkEffect watermark = new WatermarkEffect();
			watermark.MaskImage = MakeMask();

			string result = mConverter.ApplyImageEffect("QuasaRo.ImageEffects.WatermarkEffect, QuasaRo.ImageEffects", ToXml(watermark), source, Path.Combine(mFolder, "watermarked.png"));

			// The mask is scaled to 200x200 and centred: its black square covers 150-250, 50-150.
			AssertNear(Color.Black, PixelOf(result, 180, 100));
			AssertNear(Color.Black, PixelOf(result, 220, 100));
			// Outside the square the mask is transparent, so the source shows through: red at 120
			// and white at 280.
			AssertNear(Color.Red, PixelOf(result, 120, 100));
			AssertNear(Color.White, PixelOf(result, 280, 100));
		}

		[Fact]
		public void AlphaMaskEffectCutsTheCornersAndSavesAsPng()
		{
			string source = MakeImage("source.jpg", ImageFormat.Jpeg);
			AlphaMaskEffect alphaMask = new AlphaMaskEffect();
			alphaMask.MaskImage = MakeMask();

			// The converter is asked for masked.jpg but writes masked.png, as JPEG holds no alpha.
			string result = mConverter.ApplyImageEffect("QuasaRo.ImageEffects.AlphaMaskEffect, QuasaRo.ImageEffects", ToXml(alphaMask), source, Path.Combine(mFolder, "masked.jpg"));

			// Each corner takes a 20x20 quarter of the mask as its alpha: transparent but for the square's quarter.
			Assert.Equal(Path.Combine(mFolder, "masked.png"), result);
			Assert.Equal("PNG", mConverter.GetImageGlueFormat(result));
			Assert.Equal(0, PixelOf(result, 2, 2).A);
			// (15,15) falls in the top-left quarter's part of the square, 10-19, so it is opaque.
			// (397,197) lies in the bottom-right corner's transparent border, and the middle
			// (200,100) is outside every corner and stays opaque.
			Assert.Equal(255, PixelOf(result, 15, 15).A);
			Assert.Equal(0, PixelOf(result, 397, 197).A);
			Assert.Equal(255, PixelOf(result, 200, 100).A);
			// Colour inside the image is kept.
			AssertNear(Color.Red, PixelOf(result, 100, 100));
		}

		#endregion

		#region IPTC and Exif

		/// <summary>A JPEG file's data with an Exif segment holding Make and Model.</summary>
		private static byte[] WithExif(byte[] jpeg, string make, string model)
		{
			MemoryStream tiff = new MemoryStream();
			BinaryWriter w = new BinaryWriter(tiff);
			// Each string ends with a NUL, which is counted in the length its entry gives.
			byte[] makeText = Encoding.ASCII.GetBytes(make + "\0"), modelText = Encoding.ASCII.GetBytes(model + "\0");
			// A little-endian TIFF block: an 8-byte header pointing at the directory at offset 8,
			// a count of 2, two 12-byte entries and a 4-byte zero ending the directory. 8 + 2 + 24
			// + 4 = 38 is where makeText starts, and modelText follows at 38 + makeText.Length.
			w.Write(Encoding.ASCII.GetBytes("II*\0"));
			w.Write(8);
			w.Write((short)2);
			w.Write((short)0x010F); w.Write((short)2); w.Write(makeText.Length); w.Write(38);
			w.Write((short)0x0110); w.Write((short)2); w.Write(modelText.Length); w.Write(38 + makeText.Length);
			w.Write(0);
			w.Write(makeText);
			w.Write(modelText);
			byte[] exif = tiff.ToArray();

			MemoryStream result = new MemoryStream();
			// The first two bytes are the JPEG start marker. The APP1 segment goes right after
			// them, and the rest of the file follows unchanged.
			result.Write(jpeg, 0, 2);
			// The segment length counts its own two length bytes, the six bytes of "Exif\0\0" and
			// the TIFF block, but not the FF E1 marker; it is written big-endian.
			int length = 2 + 6 + exif.Length;
			result.Write(new byte[] { 0xFF, 0xE1, (byte)(length >> 8), (byte)length }, 0, 4);
			result.Write(Encoding.ASCII.GetBytes("Exif\0\0"), 0, 6);
			result.Write(exif, 0, exif.Length);
			result.Write(jpeg, 2, jpeg.Length - 2);
			return result.ToArray();
		}

		[Fact]
		public void WritesAndReadsIptcAndReadsExif()
		{
			string photo = MakeImage("photo.jpg", ImageFormat.Jpeg);
			// The photo now carries Make and Model in Exif for the read-back below.
			File.WriteAllBytes(photo, WithExif(File.ReadAllBytes(photo), "QuasaRo", "Test camera"));
			XMLSerializableDictionary iptc = new XMLSerializableDictionary();
			// The non-ASCII caption checks that such text survives the write and the read.
			iptc.Add("Caption", "Sjön i gryning");
			iptc.Add("Keyword", "lake;dawn");

			Assert.True(mConverter.UpdateImageIPTCData(photo, iptc));
			// A PNG is refused: the update returns false rather than throwing.
			Assert.False(mConverter.UpdateImageIPTCData(MakeImage("image.png", ImageFormat.Png), iptc));

			XMLSerializableDictionary data = mConverter.GetImageIPTCandExifData(photo);
			Assert.Equal("Sjön i gryning", data["Caption"]);
			Assert.Equal("lake;dawn", data["Keyword"]);
			Assert.Equal("QuasaRo", data["Make"]);
			Assert.Equal("Test camera", data["Model"]);
			// Width still reads as 400, so the image data survives the inserted Exif segment and
			// the IPTC write.
			Assert.Equal(400, mConverter.LoadDataObjectFormatInformation(photo).Width);
		}

		#endregion
	}
}
