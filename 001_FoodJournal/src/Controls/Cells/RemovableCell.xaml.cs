/*
 * A list cell that builds its XAML and registers its RemoveButton through the base class.
 */
using System;
using Xamarin.Forms;
	
namespace FoodJournal.Controls.Cells
{
	public partial class RemovableCell : BaseRemovableCell
	{
        public override event EventHandler<Object> PrimaryEventRaised;
        public override event EventHandler<Object> SecondaryEventRaised;

        public RemovableCell()
		{
			InitializeComponent();

            // Must follow InitializeComponent, which assigns the RemoveButton field from the XAML.
            SetRemovedHandler(RemoveButton);
        }
	}
}
