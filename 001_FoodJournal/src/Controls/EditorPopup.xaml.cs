/*
 * Builds a popup view, optionally with a binding context, and 200 ms after construction moves
 * keyboard focus to its editor.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditorPopup : ContentView
    {
        public EditorPopup(object bindingContext)
        {
            InitializeComponent();
            BindingContext = bindingContext;
            FocusLater();
        }

        public EditorPopup()
        {
            InitializeComponent();
            FocusLater();
        }

        /// <summary>
        /// Async void, so the constructors return at once and focusing runs later, once the view
        /// has had time to be shown.
        /// </summary>
        async void FocusLater()
        {
            await Task.Delay(200);
            editor.Focus();
        }
    }
}
