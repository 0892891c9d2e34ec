/*
 * A trigger action that waits 200 milliseconds, then asks the attached view to take focus.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FoodJournal.Controls
{
    public class FocusTriggerAction: TriggerAction<View> {
        protected override async void Invoke (View editor)
        {
            await Task.Delay(200);
            editor.Focus();
        }
    }
}
