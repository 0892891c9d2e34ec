/*
 * Wraps an editor in a stack layout and raises FocusChanged, passing true on focus and false on
 * blur.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls.Survey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyEditorView : StackLayout
    {
        public event System.EventHandler<bool> FocusChanged;

        public SurveyEditorView()
        {
            InitializeComponent();
            editor.Focused += Editor_Focused;
            // Both events share one handler; e.IsFocused tells them apart.
            editor.Unfocused += Editor_Focused;
        }

        void Editor_Focused(object sender, FocusEventArgs e)
        {
            FocusChanged?.Invoke(this, e.IsFocused);
        }
    }
}
