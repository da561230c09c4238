using System;
using System.Xml.Serialization;

namespace FileJugglerCore.Monitor {
    public class WatchDirectory: ICloneable {

        public WatchDirectory() {
        }

        /// <summary>
        /// Serialized as XML attributes.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
		public string Path { get; set; }

        [XmlAttribute]
		public bool WatchSubDirs { get; set; }

        /// <summary>
        /// How often the directory should be scanned for new files.
        /// </summary>
        /// <remarks>
        /// Interval=0 will cause the  directory to be monitored by windows in real time.
        /// Needed by network paths, that don't support realtime monitoring.
        /// </remarks>
		[XmlAttribute]
		public int Interval { get; set; }

        /// <summary>
        /// A shallow copy, which is enough because every member is a value type or a string.
        /// </summary>
        public object Clone() {
            return MemberwiseClone();
        }

    }
}
