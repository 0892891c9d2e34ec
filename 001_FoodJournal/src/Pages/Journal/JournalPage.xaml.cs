/*
 * Passes the journal list's events to the JournalPageModel in BindingContext. Each handler reads
 * Model again and does nothing when the context is not that model. Back goes home by message
 * instead of popping the page.
 */
using FoodJournal.Messages;
using FoodJournal.PageModels.Journal;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Journal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JournalPage : ContentPage
    {
        public JournalPage()
        {
            InitializeComponent();
        }

        JournalPageModel Model => BindingContext as JournalPageModel;

        /// <summary>
        /// The journal starts again from today each time it is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Model?.InitJournal();
        }

        void NutritionPicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            Model?.SelectedNutritionChangedCommand.Execute((sender as Picker).SelectedItem);
        }

        /// <summary>
        /// Reaching the last day shown loads the day before it.
        /// </summary>
        void JournalList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // This is a reference comparison with the last item. With no model the right side is
            // null, and since e.Item is non-null, nothing loads.
            if (e.Item != null && e.Item == Model?.JournalItems[Model.JournalItems.Count - 1])
                Model.LoadMoreCommand.Execute(e.Item);
        }

        protected override bool OnBackButtonPressed()
        {
            NavigationMessage.Send(NavigationMessage.Message.NavigateHome);
            // Returning true marks the press as handled, so Xamarin.Forms does not pop this page
            // itself.
            return true;
        }
    }
}
