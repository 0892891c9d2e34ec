/*
 * Document store addressed by container, document type and document id. Documents can be read and
 * written either as typed data contracts or as raw strings. Deletion takes only the type and id,
 * with no container. The consistency check takes raw content and returns T, not a bool.
 */
namespace FoodJournal.Framework.Interfaces
{
	public interface ILocalDb
	{
		T ReadDataContract<T>(string container, string documentType, string documentId) where T : class;
		void WriteDataContract<T>(string container, string documentType, string documentId, T items);
		string Read(string container, string documentType, string documentId);
		/// <summary>
		/// Reads a legacy container file; null when there is none.
		/// </summary>
		string Read(string container);
		void Write(string container, string documentType, string documentId, string xml);
		void DeleteDocument(string documentType, string documentId);
        T IsDataContractConsistent<T>(string content) where T : class;
    }
}
