/*
 * Declares an empty settings class with only a parameterless constructor.
 */
namespace Installation.Configuration {
    public class FolderSettings {
        public FolderSettings() {
        }
    }
}
