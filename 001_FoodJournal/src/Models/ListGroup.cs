using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace FoodJournal.Models
{
    /// <summary>
    /// One titled group of the search list; on iOS the title is upper-cased like a platform group
    /// header.
    /// </summary>
    public class ListGroup : ObservableCollection<SelectableFoodItemModel>
    {
        public ListGroup(string title, IEnumerable<SelectableFoodItemModel> items)
            : base(items)
        {
            Title = (Device.RuntimePlatform == Device.iOS) ? title?.ToUpper() : title;
        }

        public string Title { get; }
    }
}
