using System;

namespace ImageVaultOfficeData
{
    /// <summary>
    /// A text of the client's user interface (Key) in the language of the site (Text).
    /// </summary>
    public class ExternDataTranslatedText
    {
        public string Key { get; set; }
        public string Text { get; set; }
    }
}
