using System;
using System.Collections.ObjectModel;
using FoodJournal.Controls.Containers;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls.Survey
{
    /// <inheritdoc />
    /// <summary>
    ///     Survey item for boolean <see cref="T:FoodJournal.Framework.Models.SurveyOption" />
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveySwitchView : StackLayout, IAnimatingView
    {
        /// <summary>
        /// Bindable property of actions
        /// </summary>
        public static readonly BindableProperty ActionsProperty =
            BindableProperty.Create("Actions", typeof(ObservableCollection<SurveyAction>), typeof(SurveySwitchView),
                null, BindingMode.OneWay, propertyChanged: OnActionsPropertyChanged);

        private SurveyOption surveyOption;
        private int depth;

        /// <summary>
        ///     <see cref="T:FoodJournal.Framework.Models.SurveyOption" />
        /// </summary>
        public SurveyOption Option
        {
            get => surveyOption;
            set
            {
                if (Equals(surveyOption, value))
                    return;

                surveyOption = value;

                // The switch is bound to IsSwitchSelected, which depends on Option, so it must be
                // told to re-read when Option changes.
                OnPropertyChanged(nameof(IsSwitchSelected));
                OnPropertyChanged();
            }
        }

        private static void OnActionsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var @this = (SurveySwitchView)bindable;
            var actions = (ObservableCollection<SurveyAction>)newValue;

            // Fires for both SetValue from the Actions setter and bindings that bypass it, so the
            // switch refreshes either way.
            @this.OnPropertyChanged(nameof(IsSwitchSelected));
        }

        /// <summary>
        ///     All currently selected actions
        /// </summary>
        public ObservableCollection<SurveyAction> Actions
        {
            get => (ObservableCollection<SurveyAction>)GetValue(ActionsProperty);
            set
            {
                if (Equals(Actions, value))
                    return;

                SetValue(ActionsProperty, value);

                OnPropertyChanged(nameof(IsSwitchSelected));
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Text in the label
        /// </summary>
        public string Text
        {
            get => label.Text;
            set
            {
                if (string.Equals(Text, value))
                    return;

                label.Text = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Depth of this row
        /// </summary>
        public int Depth
        {
            get => depth;
            set
            {
                if (depth == value)
                    return;

                depth = value;

                OnDepthChanged();

                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Invokes if depth were changed
        /// </summary>
        public void OnDepthChanged()
        {
            // Each depth level indents by 15 units, so depth 3 gives a 45-wide indent.
            IndentBox.WidthRequest = Depth * SurveyOptionView.IndentPerLevel;
        }

        /// <inheritdoc />
        /// <summary>
        /// Default
        /// </summary>
        public SurveySwitchView()
        {
            InitializeComponent();

            // Applies the indent for the starting depth of 0, since the Depth setter skips
            // unchanged values.
            OnDepthChanged();

            // Binds only the switch to this view, so its IsToggled tracks IsSwitchSelected
            // regardless of the row's own BindingContext.
            Switch.BindingContext = this;
        }

        private void Contents_Tapped(object sender, EventArgs e)
        {
            IsSwitchSelected = !IsSwitchSelected;
        }

        /// <inheritdoc />
        /// <summary>
        /// <c>True</c> if the <see cref="!:Option" /> of this <see cref="T:Xamarin.Forms.View" />
        /// is represented in <see cref="!:Actions" />.
        /// </summary>
        public bool IsSwitchSelected
        {
            // When Actions is null the row reads as off; when Option is null it looks up
            // SurveyAction.None instead of the option's action.
            get => Actions?.Contains(Option?.Action ?? SurveyAction.None) ?? false;
            set
            {
                // The early return keeps a tap from raising a change and rewriting Actions when
                // the state already matches.
                if (IsSwitchSelected == value) return;

                // Unlike the getter, this assumes Actions and Option are both set; a tap before
                // either is assigned dereferences null.
                Actions.SetContains(Option.Action, value);

                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Calculates height that is needed to display this survey row given the <paramref name="width" />
        /// </summary>
        public double GetTargetHeight(double width)
        {
            var textMeasureService = DependencyService.Get<ITextMeasureService>();

            // The 10 is subtracted on top of the indent and the 50-wide switch; e.g. width 300 at
            // depth 2 leaves 300 - 30 - 50 - 10 = 210 for the label text.
            var implementingWidth = width - IndentBox.WidthRequest - Switch.WidthRequest - 10;

            return textMeasureService.MeasureTextHeight(label.Text, implementingWidth, label.FontSize);
        }
    }
}
