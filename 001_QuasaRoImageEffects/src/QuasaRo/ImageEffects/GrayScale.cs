/*
 * Converts the raster image to grayscale in place with GrayScaleExtendedCommand; the codec
 * argument is not used.
 */
using ImageConverterService.ImageEffects;
using ImageStoreNET.Classes.Interfaces;
using Leadtools;
using Leadtools.Codecs;
using Leadtools.ImageProcessing.Color;

namespace QuasaRo.ImageEffects
{
    class GrayScale:IRasterImageEffect, IImageEffect
    {
        public void ApplyEffect(RasterImage image, RasterCodecs codec)
        {
            var cmd = new GrayScaleExtendedCommand();
            cmd.Run(image);
        }
    }
}
