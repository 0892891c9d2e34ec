/*
 * Implementers return one tuple pairing a Type with an object.
 */
namespace FoodJournal.PageModels.Base
{
    public interface ISplitMasterPage
    {
        System.Tuple<System.Type, object> GetDefaultDetailPageModelTypeAndData();
    }
}
