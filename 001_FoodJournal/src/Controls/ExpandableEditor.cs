using Xamarin.Forms;

namespace FoodJournal.Controls
{
    /// <summary>
    /// An editor that grows with its text.
    /// </summary>
    public class ExpandableEditor : Editor
    {
        public ExpandableEditor()
        {
            AutoSize = EditorAutoSizeOption.TextChanges;
        }

        public void MeasureNow()
        {
            InvalidateMeasure();
        }
    }
}
