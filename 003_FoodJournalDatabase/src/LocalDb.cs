/*
 * Stores documents as text files in the app data folder. Typed documents are DataContract XML
 * written as UTF-8. Every read, write and delete of a document takes one shared lock. A missing,
 * empty or unreadable document reads as null.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Utils;

namespace FoodJournal.Database
{
    /// <summary>
    /// Keeps each document as a file "documentType-documentId" in the data folder; an empty
    /// documentType addresses the raw file name. The container is not part of the name.
    /// </summary>
    public class LocalDb : ILocalDb
    {
        /// <summary>
        /// Static, so all instances share one lock for every file operation.
        /// </summary>
        static readonly object filelock = new object();

        static string DataPath(string filename)
        {
            return Path.Combine(IOCContainer.Resolve<ISystemPath>().GetDataFolder(), filename);
        }

        static string DocumentPath(string documentType, string documentId)
        {
            // For example, ("Entry", "42") gives "Entry-42", and ("", "settings.xml") gives
            // "settings.xml".
            return DataPath(string.IsNullOrEmpty(documentType) ? documentId : documentType + "-" + documentId);
        }

        static string ReadFile(string path)
        {
            lock (filelock)
                return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        /// <summary>
        /// Null when the document is missing, empty or fails to deserialize.
        /// </summary>
        public T ReadDataContract<T>(string container, string documentType, string documentId) where T : class
        {
            return IsDataContractConsistent<T>(Read(container, documentType, documentId));
        }

        public void WriteDataContract<T>(string container, string documentType, string documentId, T items)
        {
            using (var stream = new MemoryStream())
            {
                // The serializer's output is stored as UTF-8 text, the same encoding
                // IsDataContractConsistent uses to read it back.
                new DataContractSerializer(typeof(T)).WriteObject(stream, items);
                Write(container, documentType, documentId, Encoding.UTF8.GetString(stream.ToArray()));
            }
        }

        public string Read(string container, string documentType, string documentId)
        {
            return ReadFile(DocumentPath(documentType, documentId));
        }

        /// <summary>
        /// The legacy container file "data&lt;container&gt;.dat", or null when there is none.
        /// </summary>
        public string Read(string container)
        {
            // For example, container "1" reads "data1.dat".
            return ReadFile(DataPath("data" + container + ".dat"));
        }

        public void Write(string container, string documentType, string documentId, string xml)
        {
            lock (filelock)
                File.WriteAllText(DocumentPath(documentType, documentId), xml);
        }

        public void DeleteDocument(string documentType, string documentId)
        {
            lock (filelock)
                FileIO.SyncSafeDelete(DocumentPath(documentType, documentId));
        }

        /// <summary>
        /// Deserializes the text and returns null for empty content. A parse failure is logged and
        /// also gives null, so callers cannot tell it apart from a missing document.
        /// </summary>
        public T IsDataContractConsistent<T>(string content) where T : class
        {
            if (string.IsNullOrEmpty(content))
                return null;
            try
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(content)))
                    return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "IsDataContractConsistent");
                return null;
            }
        }
    }
}
