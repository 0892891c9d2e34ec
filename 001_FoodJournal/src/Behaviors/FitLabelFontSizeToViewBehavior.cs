/*
 * Shrinks the labels inside a layout until their combined height fits the space available. ReCalc
 * runs on height changes of the layout itself (when ToParent is set) or of children added after
 * attaching. It compares the summed label heights, plus spacing and margin, with the available
 * height. When the labels are too tall it trims the spacing by 1/25 and every label's font size by
 * 0.5. Each trim changes heights again, so shrinking repeats one step per height change until the
 * labels fit.
 */
#region using

using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Xamarin.Forms;

#endregion

namespace FoodJournal.Behaviors
{
	///	<summary>
	/// Behaviour that scales the font to try and make it fit its parent
	///   height.
	///	</summary>
	public class FitLabelFontSizeToViewBehavior : Behavior<Layout<View>>
	{
        private readonly object _threadLock = new object();

        /// <summary>
        /// False while ReCalc is changing fonts and spacing, so the height changes it causes are
        /// ignored.
        /// </summary>
        private bool _canNotifyChildrenChanges;
		private Layout<View> _layout;

		private bool toParent = true;

        public bool ToParent
		{
			get => this.toParent;
            set
			{
				if (this.toParent == value) return;

				this.toParent = value;
				this.OnPropertyChanged(this, new PropertyChangedEventArgs(nameof(this.ToParent)));
			}
		}

		/// <summary>
		/// Extra height added to the label total, but only when the layout is a Grid or a
		/// StackLayout.
		/// </summary>
		private double topPlusBottomMargin;

		public double TopPlusBottomMargin
		{
			get => this.topPlusBottomMargin;
            set
			{
				if (this.topPlusBottomMargin == value) return;
				this.topPlusBottomMargin = value;
				this.OnPropertyChanged(this, new PropertyChangedEventArgs(nameof(this.TopPlusBottomMargin)));
			}
		}

		protected override void OnAttachedTo(Layout<View> bindable)
		{
			base.OnAttachedTo(bindable);
			this._layout = bindable;
			this._canNotifyChildrenChanges = true;
			if (this.ToParent)
				this._layout.PropertyChanged += this.OnPropertyChanged;

			this._layout.ChildAdded += LayoutOnChildAdded;
		}

		private void LayoutOnChildAdded(object sender, ElementEventArgs elementEventArgs)
		{
			elementEventArgs.Element.PropertyChanged += this.OnPropertyChanged;
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (propertyChangedEventArgs.PropertyName == VisualElement.HeightProperty.PropertyName)
			{
				if (!this._canNotifyChildrenChanges)
					return;

				var label = sender as View;

				if (label != null && label.Height > 0)
					this.ReCalc();
			}
		}

		public void ReCalc()
		{
			lock (this._threadLock)
			{
				var labelsHeight = this.CalcLabelHeights();
				// A negative total means some label reports a negative height, so there is nothing
				// usable to measure yet.
				if (labelsHeight < 0)
					return;

				double layoutHeight;
				if (this.ToParent)
				{
					View parent = this._layout.Parent as View;
					if (parent == null)
						return;
					// With ToParent, the available space is the parent's height minus this
					// layout's own top and bottom padding.
					layoutHeight = parent.Height - this._layout.Padding.Top - this._layout.Padding.Bottom;
				}
				else
					layoutHeight = this._layout.Height - this._layout.Padding.Top - this._layout.Padding.Bottom;

				var grid = this._layout as Grid;
				if (grid != null)
				{
					// e.g. 3 rows with RowSpacing 10 add 2 gaps, which is 20 units, plus
					// TopPlusBottomMargin.
					labelsHeight = labelsHeight + grid.RowSpacing * (grid.RowDefinitions.Count - 1) + TopPlusBottomMargin;
				}

				var stack = this._layout as StackLayout;
				if (stack != null)
				{
					labelsHeight = labelsHeight + stack.Spacing * (stack.Children.Count - 1) + TopPlusBottomMargin;
				}

				// labels already fit
                if (layoutHeight - 2 > labelsHeight || labelsHeight < layoutHeight + 2)
					return;

				this._canNotifyChildrenChanges = false;

				// more space to save
				if (grid != null)
				{
					// reduce row spacing
					grid.RowSpacing -= grid.RowSpacing / 25;
				}

				if (stack != null && stack.Spacing > 0)
				{
					// reduce stack spacing
					stack.Spacing -= stack.Spacing / 25;
				}

				var listLabels = this._layout.Children.OfType<Label>();
				int counter = 0;

				foreach (var label in listLabels)
				{
					label.FontSize = label.FontSize - 0.5;
					label.VerticalOptions = LayoutOptions.CenterAndExpand;
					counter++;
				}
				this._canNotifyChildrenChanges = true;
			}
		}

		private double CalcLabelHeights()
		{
			var listLabels =
                from view in this._layout.Children
                where view is Label
				select view;
			;

			return listLabels.Aggregate(0.0, (current, label) => current + label.Height);
		}
	}
}
