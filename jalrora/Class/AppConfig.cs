using System.IO;
using System.Xml.Serialization;

namespace jalrora.Class {
    /// <summary>
    /// Provides a singleton for getting config from file
    /// </summary>
    public class AppConfig {
        /// <summary>
        /// Singleton instance
        /// </summary>
        private static AppConfig instance;

        public static AppConfig Instance {
            get {
                // ready is set before reading, so if deserialising throws, later calls return
                // without retrying and instance may be null.
                if(!ready) {
                    ReadFromFile();
                }
                return instance;
            }
        }

        /// <summary>
        /// Whether the config has been read
        /// </summary>
        private static bool ready = false;

        /// <summary>
        /// Where the config file is kept.
        /// </summary>
        private static readonly string filename = FileUtil.AppDataFileName("config.xml");

        /// <summary>
        /// Maximum file size to save to the library
        /// </summary>
        public int SaveSize = 1000;

        /// <summary>
        /// Whether printing is allowed
        /// </summary>
        public Allow AllowPrint = Allow.Yes;

        /// <summary>
        /// Access password
        /// </summary>
        public string Password = "";

        /// <summary>
        /// Base address of the site (catalog, download, credits, registration)
        /// </summary>
        public string SiteAddress = "http://127.0.0.1:5080/";

        private static void ReadFromFile() {
            ready = true;
            if(File.Exists(filename)) {
                XmlSerializer ser = new XmlSerializer(typeof(AppConfig));

                using(FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    instance = (AppConfig)ser.Deserialize(stream);
                }
            } else {
                // With no file, the field defaults below apply.
                instance = new AppConfig();
            }
        }

        /// <summary>
        /// Drops unsaved changes: the next use of Instance reads the file again.
        /// </summary>
        public static void Reload() {
            ready = false;
        }

        public static void Save() {
            XmlSerializer ser = new XmlSerializer(typeof(AppConfig));
            // Save goes through Instance, so the file is read first if it has not been loaded yet.
            using(TextWriter writer = new StreamWriter(filename)) {
                ser.Serialize(writer, Instance);
            }
        }
    }

}
