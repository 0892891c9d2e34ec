/*
 * Builds a colored summary label for a food entry whenever its binding context changes. Up to four
 * amount pairs become gray name spans and value spans colored by their position, joined by gray
 * commas.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using FoodJournal.Models;
using FoodJournal.Helpers;
using FoodJournal.Framework.Utils;
using FoodJournal.Framework.Models;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using FoodJournal.Controls;

namespace FoodJournal.Controls.Cells
{
    public partial class FoodItemCell : ContentView
    {
        private const int CountOfVisibleProperties = 4;

        public FoodItemCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();


            // Any other binding context, including null, leaves the label's previous text
            // unchanged.
            if (!(BindingContext is EntryModelFoodItem))
                return;

            FormattedString str = new FormattedString();
            var AmountList = (BindingContext as EntryModelFoodItem).AmountList;

            // One-based position that picks each value's color and decides whether a separator
            // follows.
            int count = 1;

            foreach (var item in AmountList.Take(CountOfVisibleProperties))
            {
                var point = item.Item1;
                var value = item.Item2.ToUIString();

                str.Spans.Add(new Span()
                {
                    Text = $"{point.GetLocalizedText()}: ",
                    ForegroundColor = (Color)Application.Current.Resources["Gray"]
                });

                str.Spans.Add(new Span()
                {
                    Text = $"{value}",
                    ForegroundColor = StandardPropertyColor.GetColor(count)
                });

                // A comma follows only when another pair will be shown: with three amounts, counts
                // 1 and 2 get commas and count 3 does not.
                if (count < CountOfVisibleProperties && count < AmountList.Count)
                {
                    str.Spans.Add(new Span()
                    {
                        Text = $", ",
                        ForegroundColor = (Color)Application.Current.Resources["Gray"]
                    });
                }


                count++;
            }

            FormattedLabel.FormattedText = str;
        }

    }
}
