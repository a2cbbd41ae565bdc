/*
 * Blends a mask picture over a raster image as a centered watermark, scaled to fit while keeping
 * its aspect ratio. As in the alpha-mask effect, the Bitmap goes through XML as PNG bytes.
 * ApplyEffect reloads those bytes through the LEADTOOLS codec, so MaskImage must be set first. The
 * mask's own alpha channel decides how strongly each part of it covers the image.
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
    public class WatermarkEffect: IRasterImageEffect, IImageEffect
    {

        [XmlIgnore]
        public Bitmap MaskImage { get; set; }

        [XmlElement("MaskImage")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public byte[] MaskImageSerialized
        {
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
                MaskImage = new Bitmap(new MemoryStream(value));
            }
        }

        public void ApplyEffect(RasterImage image, RasterCodecs codec)
        {
            RasterImage maskImage;
            using (var ms = new MemoryStream(MaskImageSerialized))
	        {
		        maskImage = codec.Load(ms);
	        }

	        // Comparing width-to-height ratios picks the side to fit. A relatively narrower mask
	        // fills the full height, and a wider or equal one fills the full width.
	        var maskImageRatio = (double) maskImage.Width/maskImage.Height;
			var inputImageRatio = (double)image.Width / image.Height;
	        if (maskImageRatio < inputImageRatio)
	        {
		        // Example: a 400x200 image (ratio 2) with a 100x100 mask (ratio 1) gives newWidth
		        // 200 and offset (400-200)/2 = 100, so the mask sits centered horizontally.
		        var newWidth = (int)(image.Height*maskImageRatio);
		        var newOffsetX = (image.Width - newWidth)/2;
		        new SizeCommand(newWidth, image.Height, RasterSizeFlags.Bicubic).Run(maskImage);
		        // The resized mask's alpha channel is the feathering mask when the mask is blended
		        // onto the image.
		        using (var alphaImage = maskImage.CreateAlphaImage())
		            new FeatherAlphaBlendCommand(maskImage, new LeadPoint(0, 0), new LeadRect(newOffsetX, 0, maskImage.Width, maskImage.Height), alphaImage).Run(image);
	        }
	        else
	        {
		        // Example: a 300x600 image (ratio 0.5) with a 200x100 mask (ratio 2) gives
		        // newHeight 150 and offset (600-150)/2 = 225.
		        var newHeight = (int) (image.Width / maskImageRatio);
		        var newOffsetY = (image.Height - newHeight) / 2;
		        new SizeCommand(image.Width, newHeight, RasterSizeFlags.Bicubic).Run(maskImage);
		        using (var alphaImage = maskImage.CreateAlphaImage())
		            new FeatherAlphaBlendCommand(maskImage, new LeadPoint(0, 0), new LeadRect(0, newOffsetY, maskImage.Width, maskImage.Height), alphaImage).Run(image);
	        }
	        // Only the codec-loaded copy is freed; MaskImage stays available for later runs.
	        maskImage.Dispose();
        }
    }
}
