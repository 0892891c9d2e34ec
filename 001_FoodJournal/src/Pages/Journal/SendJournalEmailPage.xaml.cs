/*
 * Code-behind for the journal e-mail page; it only loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Journal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendJournalEmailPage : ContentPage
    {
        public SendJournalEmailPage()
        {
            InitializeComponent();
        }
    }
}
