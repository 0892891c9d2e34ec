using System;

namespace FoodJournal.Controls.Cells
{
    /// <summary>
    /// The selected serving size in edit mode: its multiplier is typed in place, and the model
    /// reports each change as the size chosen again.
    /// </summary>
    public partial class ServingSizeEditorCell : BaseRemovableCell
    {
        public override event EventHandler<object> PrimaryEventRaised;
        public override event EventHandler<object> SecondaryEventRaised;

        public ServingSizeEditorCell()
        {
            InitializeComponent();
            SetRemovedHandler(RemoveButton);
        }
    }
}
