/*
 * Extends the general image effect contract with a step that works on a Leadtools raster image and
 * its codecs.
 */
using ImageStoreNET.Classes.Interfaces;

using Leadtools;
using Leadtools.Codecs;

namespace ImageConverterService.ImageEffects
{
    public interface IRasterImageEffect : IImageEffect
    {
        void ApplyEffect(RasterImage image, RasterCodecs codec);
    }
}
