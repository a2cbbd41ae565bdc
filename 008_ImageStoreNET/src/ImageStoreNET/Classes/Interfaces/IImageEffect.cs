namespace ImageStoreNET.Classes.Interfaces {
    /// <summary>
    /// Marks an image effect plug-in. ImageEffect loads the implementing type by its "type, assembly" name and
    /// deserializes its settings from xml; the image converter applies it (e.g. as an IRasterImageEffect).
    /// </summary>
    public interface IImageEffect {
    }
}
