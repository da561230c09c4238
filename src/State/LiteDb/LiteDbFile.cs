using System.IO;
using LiteDB;

namespace FileJugglerCore.State.LiteDb
{
    /// <summary>
    /// A LiteDB database file (and its "-log" file) opened over one stream each. LiteDB reads what
    /// it wrote through a second handle on the file, and Mono keeps a write of exactly one buffer
    /// (a LiteDB page) in the first handle's buffer, so on Mono LiteDB's checkpoint fails and
    /// every commit fails once the log is full; over a single stream every read sees every write.
    /// </summary>
    public class LiteDbFile : LiteDatabase
    {
        private readonly FileStream dataStream;
        private readonly FileStream logStream;

        public LiteDbFile(string filePath) : this(Open(filePath), Open(Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + "-log" + Path.GetExtension(filePath))))
        {
        }

        private LiteDbFile(FileStream dataStream, FileStream logStream) : base(dataStream, null, logStream)
        {
            this.dataStream = dataStream;
            this.logStream = logStream;
        }

        /// <summary>
        /// Rewrites the file without the space of deleted documents. LiteDB's own Rebuild works only
        /// on a database it opened by file name, so every collection, with its indexes, and the user
        /// version are copied into a new file that then takes the old one's place.
        /// </summary>
        public static void Rebuild(string filePath)
        {
            var rebuiltPath = filePath + ".rebuild";
            using (var source = new LiteDbFile(filePath))
            using (var target = new LiteDbFile(rebuiltPath))
            {
                foreach (var name in source.GetCollectionNames())
                {
                    var collection = target.GetCollection(name);
                    foreach (var index in source.GetCollection("$indexes").Find(Query.EQ("collection", name)))
                    {
                        if (index["name"] != "_id")
                            collection.EnsureIndex(index["name"], BsonExpression.Create(index["expression"]), index["unique"]);
                    }
                    collection.Insert(source.GetCollection(name).FindAll());
                }
                target.UserVersion = source.UserVersion;
            }
            File.Delete(filePath);
            File.Move(rebuiltPath, filePath);
        }

        private static FileStream Open(string filePath)
        {
            return new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
        }

        /// <summary>
        /// Closing checkpoints the log into the data file; the empty log file is then deleted, as
        /// LiteDB does with its own.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposing)
                return;
            dataStream.Dispose();
            var logIsEmpty = logStream.Length == 0;
            logStream.Dispose();
            if (logIsEmpty)
                File.Delete(logStream.Name);
        }
    }
}
