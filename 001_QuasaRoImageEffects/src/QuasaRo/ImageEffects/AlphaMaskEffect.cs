/*
 * Builds an alpha channel for a raster image from a mask picture, using only the mask's four
 * corner quadrants. The mask is held as a System.Drawing Bitmap and goes through XML serialization
 * as PNG bytes via MaskImageSerialized. ApplyEffect reads those same bytes back through the
 * LEADTOOLS codec, so MaskImage must be set before the effect runs. Each quarter of the mask
 * becomes the alpha of the matching corner of a white canvas the size of the target, and that
 * canvas is then attached as the target's alpha image.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml.Serialization;
using ImageConverterService.ImageEffects;
using ImageStoreNET.Classes.Interfaces;
using Leadtools;
using Leadtools.Codecs;
using Leadtools.Drawing;
using Leadtools.ImageProcessing;
using Leadtools.ImageProcessing.Effects;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using RectangleF = System.Drawing.RectangleF;
using Size = System.Drawing.Size;

namespace QuasaRo.ImageEffects
{
    public class AlphaMaskEffect: IRasterImageEffect, IImageEffect
    {

        /// <summary>
        /// Not serialized itself; MaskImageSerialized carries it as PNG bytes instead.
        /// </summary>
        [XmlIgnore]
        public Bitmap MaskImage { get; set; }

        [XmlElement("MaskImage")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public byte[] MaskImageSerialized
        {
            // Encodes to PNG on every read, so each call yields a fresh lossless byte copy, or
            // null when no mask is set.
            get
            {
                if (MaskImage == null) return null;
                using (var ms = new MemoryStream())
                {
                    MaskImage.Save(ms, ImageFormat.Png);
                    return ms.ToArray();
                }
            }
            set
            {
                if (value == null)
                {
                    MaskImage = null;
                    return;
                }
                // Copying into a new Bitmap lets both the stream and the decoded bitmap be
                // disposed, since a Bitmap built directly on a stream needs that stream to stay
                // open.
                using (var ms = new MemoryStream(value))
                using (var loaded = new Bitmap(ms))
                    MaskImage = new Bitmap(loaded);
            }
        }


        public void ApplyEffect(RasterImage image, RasterCodecs codec)
        {
	        if (image.OriginalFormat != RasterImageFormat.Png || image.OriginalFormat != RasterImageFormat.Gif) {
		        image.OriginalFormat = RasterImageFormat.Png;
	        }
            RasterImage maskImage;
            // A null MaskImage yields null bytes here, and the MemoryStream constructor then
            // throws ArgumentNullException.
            using (var ms = new MemoryStream(MaskImageSerialized))
            {
                maskImage = codec.Load(ms);
            }

            // Integer halves drop an odd last row or column: a 201x150 mask gives hw 100 and hh
            // 75, so the four quadrants cover only 200x150.
            var hw = maskImage.Width/2;
            var hh = maskImage.Height/2;
            var img1 = maskImage.Clone();
            var img2 = maskImage.Clone();
            var img3 = maskImage.Clone();
            var img4 = maskImage.Clone();
            // Each clone is cropped to one quadrant, in the order top-left, top-right,
            // bottom-left, bottom-right.
            new CropCommand(new LeadRect(new LeadPoint(0, 0), new LeadSize(hw, hh))).Run(img1);
            new CropCommand(new LeadRect(new LeadPoint(hw, 0), new LeadSize(hw, hh))).Run(img2);
            new CropCommand(new LeadRect(new LeadPoint(0, hh), new LeadSize(hw, hh))).Run(img3);
            new CropCommand(new LeadRect(new LeadPoint(hw, hh), new LeadSize(hw, hh))).Run(img4);

            // The canvas is sized to the target rather than the mask, and takes its order,
            // perspective and palette from the mask.
            var alphaImage = new RasterImage(RasterMemoryFlags.Conventional, image.Width, image.Height, 32,
                maskImage.Order, maskImage.ViewPerspective, maskImage.GetPalette(), new byte[] { }, 0)
            {
                Transparent = true
            };

            using (var painter = RasterImagePainter.CreateGraphics(alphaImage))
            {
                // The white fill stays wherever no quadrant lands, which is the whole middle when
                // the target is larger than the mask.
                painter.Graphics.FillRectangle(Brushes.White, 0,0, image.Width, image.Height);
            }
            // Corners are anchored to the target's edges. For a 200x200 mask on an 800x600 image,
            // hw and hh are 100, and the quadrants land at (0,0), (700,0), (0,500) and (700,500),
            // each 100x100.
            using (var alpha1 = img1.CreateAlphaImage())
                new AlphaBlendCommand(alpha1, new LeadPoint(), new LeadRect(0, 0, hw, hh), 255).Run(alphaImage);
            using (var alpha2 = img2.CreateAlphaImage())
                new AlphaBlendCommand(alpha2, new LeadPoint(), new LeadRect(image.Width - hw, 0, hw, hh), 255)
                    .Run(alphaImage);
            using (var alpha3 = img3.CreateAlphaImage())
                new AlphaBlendCommand(alpha3, new LeadPoint(),
                    new LeadRect(0, image.Height - hh, hw, hh), 255).Run(alphaImage);
            using (var alpha4 = img4.CreateAlphaImage())
                new AlphaBlendCommand(alpha4, new LeadPoint(),
                    new LeadRect(image.Width - hw, image.Height - hh, hw, hh), 255).Run(alphaImage);

            image.SetAlphaImage(alphaImage);
            // Frees the canvas, the four quadrant clones and the codec-loaded mask; the Bitmap in
            // MaskImage is left as is.
            alphaImage.Dispose();
            img1.Dispose();
            img2.Dispose();
            img3.Dispose();
            img4.Dispose();
            maskImage.Dispose();
        }
    }
}
