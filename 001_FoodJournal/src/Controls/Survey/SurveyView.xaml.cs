/*
 * Shows a survey as a drill-down stack: a title, the path of options the user has tapped, then the
 * options offered beneath the last of them. Taps on option views extend or shorten that path, and
 * each change rebuilds a list of views that is handed to the inherited DesiredState. After the
 * stack's animation finishes, the path length and the count of plain options are pushed out
 * through bindable properties. Focusing an editor or email field switches to a single-view mode
 * that shows just the last selected option (or the title) and that field. Lowering
 * SelectedOptionCount or clearing SingleViewMode from a binding steps back one level.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FoodJournal.Framework.Models;

namespace FoodJournal.Controls.Survey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyView : Containers.AnimatingStack
    {
        public static readonly BindableProperty SurveyProperty = BindableProperty.Create("Survey", typeof(SurveyModel), typeof(SurveyView), null, BindingMode.OneWay, propertyChanged: OnSurveyPropertyChanged);
        private static void OnSurveyPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (SurveyView)bindable;
            var survey = (SurveyModel)newValue;
            // A new survey restarts from the root with no selections, out of any focused input.
            view.FocusView = null;
            // With a null survey the contents are left as they were, because GetChildren needs a
            // survey to query.
            if (survey != null)
                view.SelectOptionView(null);
        }
        public SurveyModel Survey
        {
            get { return (SurveyModel)GetValue(SurveyProperty); }
            set
            {
                if (Equals(Survey, value))
                    return;

                SetValue(SurveyProperty, value);
                OnPropertyChanged(nameof(Survey));
            }
        }

        /// <summary>
        /// Two-way: the view writes the path length here after each animation, and a smaller value
        /// written from outside is taken as a request to go back one level.
        /// </summary>
        public static readonly BindableProperty SelectedOptionCountProperty = BindableProperty.Create("SelectedOptionCount", typeof(int), typeof(SurveyView), 0, BindingMode.TwoWay, propertyChanged: OnSelectedOptionCountPropertyChanged);
        /// <summary>
        /// Set only while OnAnimationFinished pushes values out, so the view's own updates of
        /// SelectedOptionCount do not trigger GoBack.
        /// </summary>
        bool refreshing;
        private static void OnSelectedOptionCountPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (SurveyView)bindable;
            var value = (int)newValue;
            // For example, with two options on the path, a binding that writes 1 calls GoBack
            // once, which drops the focused field if there is one and otherwise the last option;
            // writing 0 also steps back only once.
            if (!view.refreshing && value < (int)oldValue)
                view.GoBack();
        }
        public int SelectedOptionCount
        {
            get { return (int)GetValue(SelectedOptionCountProperty); }
            set
            {
                if (SelectedOptionCount == value)
                    return;

                SetValue(SelectedOptionCountProperty, value);
                OnPropertyChanged(nameof(SelectedOptionCount));
            }
        }

        /// <summary>
        /// Count of plain options from the last GetChildren call, held until OnAnimationFinished
        /// copies it into AvailableOptionCount.
        /// </summary>
        int availableoptioncount;
        /// <summary>
        /// Flows only out to the binding source and counts options that are neither check marks nor
        /// data entries.
        /// </summary>
        public static readonly BindableProperty AvailableOptionCountProperty = BindableProperty.Create("AvailableOptionCount", typeof(int), typeof(SurveyView), 0, BindingMode.OneWayToSource);
        public int AvailableOptionCount
        {
            get { return (int)GetValue(AvailableOptionCountProperty); }
            set
            {
                if (AvailableOptionCount == value)
                    return;

                SetValue(AvailableOptionCountProperty, value);
                OnPropertyChanged(nameof(AvailableOptionCount));
            }
        }

        /// <summary>
        /// Reports the option whose children are listed, or null at the root; RefreshDesiredState
        /// writes it only when no field has focus.
        /// </summary>
        public static readonly BindableProperty SelectedOptionProperty = BindableProperty.Create("SelectedOption", typeof(SurveyOption), typeof(SurveyView), null, BindingMode.OneWayToSource);
        public SurveyOption SelectedOption
        {
            get { return (SurveyOption)GetValue(SelectedOptionProperty); }
            set
            {
                if (Equals(SelectedOption, value))
                    return;

                SetValue(SelectedOptionProperty, value);
                OnPropertyChanged(nameof(SelectedOption));
            }
        }

        /// <summary>
        /// Turned on whenever a field gains focus; a binding that sets it to false while a field is
        /// focused leaves that field through GoBack.
        /// </summary>
        public static readonly BindableProperty SingleViewModeProperty = BindableProperty.Create("SingleViewMode", typeof(bool), typeof(SurveyView), false, BindingMode.TwoWay, propertyChanged: OnSingleViewModePropertyChanged);
        private static void OnSingleViewModePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (SurveyView)bindable;
            var value = (bool)newValue;
            if (!value && view.FocusView != null)
                view.GoBack();
        }
        public bool SingleViewMode
        {
            get { return (bool)GetValue(SingleViewModeProperty); }
            set
            {
                if (SingleViewMode == value)
                    return;

                SetValue(SingleViewModeProperty, value);
                OnPropertyChanged(nameof(SingleViewMode));
            }
        }

        /// <summary>
        /// The handler moves from the old collection to the new one, so only the current collection
        /// can trigger refreshes.
        /// </summary>
        public static readonly BindableProperty ActionsProperty = BindableProperty.Create("Actions", typeof(ObservableCollection<SurveyAction>), typeof(SurveyView), null, BindingMode.OneWay, propertyChanged: OnActionsPropertyChanged);
        private static void OnActionsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (SurveyView)bindable;
            var oldcollection = (ObservableCollection<SurveyAction>)oldValue;
            if (oldcollection != null)
                oldcollection.CollectionChanged -= view.Value_CollectionChanged;

            var newcollection = (ObservableCollection<SurveyAction>)newValue;
            if (newcollection != null)
                newcollection.CollectionChanged += view.Value_CollectionChanged;
        }
        void Value_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only adding or removing Contact or HelpWithTranslation rebuilds the contents; other
            // action changes are ignored here.
            if ((e.NewItems?.Contains(SurveyAction.Contact) ?? false) ||
                (e.OldItems?.Contains(SurveyAction.Contact) ?? false))
				RefreshDesiredState();
			if ((e.NewItems?.Contains(SurveyAction.HelpWithTranslation) ?? false) ||
				(e.OldItems?.Contains(SurveyAction.HelpWithTranslation) ?? false))
				RefreshDesiredState();
        }
        public ObservableCollection<SurveyAction> Actions
        {
            get { return (ObservableCollection<SurveyAction>)GetValue(ActionsProperty); }
            set
            {
                if (Equals(Actions, value))
                    return;

                SetValue(ActionsProperty, value);
                OnPropertyChanged(nameof(Actions));
            }
        }

        /// <summary>
        /// The editor or email field that currently has focus; while set, the contents shrink to
        /// the last selected option and this field.
        /// </summary>
        View focusView;
        View FocusView
        {
            get { return focusView; }
            set
            {
                if (Equals(focusView, value))
                    return;
                focusView = value;
                OnPropertyChanged(nameof(FocusView));
                // Keeps SingleViewMode in step; when this clears focus, the mode change handler
                // already sees a null FocusView and does not call GoBack again.
                SingleViewMode = value != null;
            }
        }

        /// <summary>
        /// Path of tapped options from the root down; the last entry is the option whose children
        /// are listed, and the count is the depth given to newly built views.
        /// </summary>
        List<SurveyOptionView> SelectedOptionViews = new List<SurveyOptionView>();

        public SurveyView()
        {
            InitializeComponent();
        }

        void OptionView_Tapped(object sender, TappedEventArgs e)
        {
            var view = sender as SurveyOptionView;
            if (view == null)
                return;
            SelectOptionView(view);
        }

        /// <summary>
        /// Steps back one level: it leaves focus first if a field has it, otherwise pops the last
        /// tapped option; at the root with no focus it does nothing.
        /// </summary>
        void GoBack()
        {
            if (FocusView != null)
            {
                FocusView = null;
                RefreshDesiredState();
            }
            else
            {
                if (SelectedOptionViews.Count > 0)
                {
                    SelectedOptionViews.RemoveAt(SelectedOptionViews.Count - 1);
                    RefreshDesiredState();
                }
            }
        }

        /// <summary>
        /// Null returns to the root. Tapping an option already on the path removes the last entry
        /// rather than the tapped one, so with path [A, B] tapping A leaves [A]. Any tap while a
        /// field has focus only drops focus.
        /// </summary>
        void SelectOptionView(SurveyOptionView View)
        {
            if (FocusView != null)
            {
                FocusView = null;
            }
            else if (View == null)
            {
                SelectedOptionViews.Clear();
            }
            else
            {
                if (SelectedOptionViews.Contains(View))
                    SelectedOptionViews.RemoveAt(SelectedOptionViews.Count - 1);
                else
                    SelectedOptionViews.Add(View);
            }
            RefreshDesiredState();
        }

        /// <summary>
        /// Builds the target list from top to bottom: the title, the path, then one view per child
        /// of the last path option (the root options when the path is empty). In focus mode the
        /// list is the last path option, or the title, followed by the focused field.
        /// </summary>
        void RefreshDesiredState()
        {
            var contents = new List<View>();
            if (FocusView == null)
            {
                var option = SelectedOptionViews.LastOrDefault()?.Option;
                var children = GetChildren(option);

                var depth = SelectedOptionViews.Count;

                contents.Add(title);
                contents.AddRange(SelectedOptionViews);
                contents.AddRange(children.Select(i => GetView(i, depth)));

                SelectedOption = option;
            }
            else
            {
                View lastOption = SelectedOptionViews.LastOrDefault();
                if (lastOption == null)
                    lastOption = title;
                contents.Add(lastOption);
                contents.Add(FocusView);
            }
            DesiredState.SetContents(contents);
        }

        protected override void OnAnimationFinished()
        {
            base.OnAnimationFinished();
            // The flag keeps OnSelectedOptionCountPropertyChanged from treating a shrink caused by
            // a tap as a back request; a path that went from 2 to 1 would otherwise be popped once
            // more.
            refreshing = true;
            SelectedOptionCount = SelectedOptionViews.Count;
            AvailableOptionCount = availableoptioncount;
            refreshing = false;
        }

        IEnumerable<SurveyOption> GetChildren(SurveyOption option)
        {
            // Passes the current actions as a set, empty when Actions is null; expects Survey to
            // be set.
            var actions = Actions == null ? new HashSet<SurveyAction>() : new HashSet<SurveyAction>(Actions);
            var items = Survey.GetCurrentOptions(option, actions);
            // For example, three plain options, one check mark and one data entry give a count of
            // 3.
            availableoptioncount = items.Where(o => !o.IsCheckMark && !(o is SurveyOptionData)).Count();
            return items;
        }

        /// <summary>
        /// Maps an option to the view that shows it, reusing views where possible so that the same
        /// option keeps the same view across refreshes.
        /// </summary>
        View GetView(SurveyOption option, int depth)
        {
            // All data options share the two existing fields: email when the Email flag is set,
            // otherwise editor.
            if (option is SurveyOptionData)
            {
                if (((SurveyOptionData)option).Data.HasFlag(SurveyData.Email))
                    return email;
                return editor;
            }
            // A child already built for this same option is returned as is and keeps the depth it
            // was created with.
            foreach (var preexisting in Children)
            {
                if (preexisting is SurveyOptionView)
                {
                    var preexistingview = preexisting as SurveyOptionView;
                    if (preexistingview.Option == option)
                        return preexistingview;
                }
                if (preexisting is SurveySwitchView)
                {
                    var preexistingview = preexisting as SurveySwitchView;
                    if (preexistingview.Option == option)
                        return preexistingview;
                }
            }
            View view;
            if (option.IsCheckMark)
            {
                // The Contact check mark reuses the contact control, retitled for this option, and
                // returns its container contactOptions instead of a new view.
                if (option.Action == SurveyAction.Contact)
                {
                    contact.Text = option.Text;
                    contact.Option = option;
                    return contactOptions;
                }
                view = new SurveySwitchView { Option = option, Depth = depth, Text = option.Text };
                // The switch's Actions comes from a binding path named Actions on its binding
                // context, not directly from this view's property.
                view.SetBinding(SurveySwitchView.ActionsProperty, new Binding(nameof(Actions)));
            }
            else
            {
                view = new SurveyOptionView { Option = option, Depth = depth, Text = option.Text };
                ((SurveyOptionView)view).Tapped += OptionView_Tapped;
            }
            // New views join Children fully transparent and with layout flags cleared.
            Children.Add(view);
            view.Opacity = 0;
            AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.None);
            return view;
        }

        /// <summary>
        /// Gaining focus enters single-view mode at once. Losing focus clears FocusView, then waits
        /// 100 ms and rebuilds only if no animation is running by then.
        /// </summary>
        async void editor_FocusChanged(object sender, bool e)
        {
            FocusView = e ? sender as View : null;
            if (e)
                RefreshDesiredState();
            else
            {
                await Task.Delay(100);
                if (!animating)
                    RefreshDesiredState();
            }
        }
    }
}
