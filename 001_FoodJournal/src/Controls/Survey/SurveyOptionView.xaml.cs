/*
 * Shows one survey option as a label indented by its depth, and raises Tapped with its binding
 * context when the contents are tapped. Setting Depth resizes the indent box. GetTargetHeight then
 * takes that indent width off the given width and asks a text-measuring dependency service for the
 * label's height.
 */
using FoodJournal.Framework.Models;
using FoodJournal.Helpers;
using FoodJournal.Interfaces;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls.Survey
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class SurveyOptionView : StackLayout, Containers.IAnimatingView
	{
		SurveyOption option;

		public SurveyOption Option
		{
			get => option;
			set
			{
				if (object.Equals (this.option, value)) return;
				this.option = value;
				OnPropertyChanged (nameof (Option));
			}
		}

		public String Text {
			get => label.Text;
			set
			{
				if (string.Equals (this.Text, value, StringComparison.Ordinal)) return;
				this.label.Text = value;
				OnPropertyChanged (nameof (Text));
			}
		}

		int depth = 0;

		public int Depth
		{
			get => depth;
			set
			{
				if (this.depth == value) return;
				this.depth = value;
				OnDepthChanged ();
				OnPropertyChanged (nameof (Depth));
			}
		}

		public void OnDepthChanged()
		{
			// Depth 2 gives an indent width of 30.
			this.IndentBox.WidthRequest = Depth * IndentPerLevel;
		}

		public event EventHandler<TappedEventArgs> Tapped;

		public const int IndentPerLevel = 15;

		public SurveyOptionView ()
		{
			InitializeComponent ();
			// Applies the starting depth of zero, so the indent width starts at 0.
			OnDepthChanged ();
		}

		void Contents_Tapped(object sender, EventArgs e)
		{
			this.Tapped?.Invoke (this, new TappedEventArgs (this.BindingContext));
		}

		public double GetTargetHeight(double width)
		{
			// A further 10 comes off after the indent, so width 300 at depth 2 leaves 260 for the
			// label.
			var labelWidth = width - this.IndentBox.WidthRequest - 10;

			var textSize = DependencyService.Get<ITextMeasureService> ().MeasureTextHeight (this.label.Text, labelWidth, this.label.FontSize);

			return textSize;
		}

		public override string ToString()
		{
			return $"{Depth} {Text}";
		}
	}
}
