/*
 * Holds a category's name, numeric id and image count, and looks up a translated display name by
 * id the first time it is read. When the lookup gives nothing, it falls back to the stored name.
 */
using System;

namespace ImageStoreNET.Classes.Data
{
    public class Category
    {
        private string _translatedName;

        public static Type Type
        {
            get
            {
                return typeof(Category);
            }
        }

        public string Name { get; set; }
        public int Id { get; set; }
        public int NrOfImages { get; set; }

        public string TranslatedName
        {
            get
            {
                if (_translatedName == null)
                {
                    // Only a non-null result is kept, so when no translation exists the lookup
                    // runs again on every read.
                    _translatedName = TranslateClass.GetTranslatedCategoryName(Id);
                }
                if (_translatedName == null)
                {
                    return Name;
                }
                return _translatedName;
            }
        }

        public Category()
        {
            NrOfImages = 0;
            Id = 0;
            Name = null;
        }

        public Category(string name, int id)
        {
            NrOfImages = 0;
            Name = name;
            Id = id;
        }
    }
}
