/*
 * Pairs a label line with a borderless time picker and keeps the bindable Time value in step with
 * it. Picker edits reach Time when the picker loses focus, and changes to Time are pushed back
 * into the picker once it exists.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FoodJournal.Controls
{
    /// <summary>
    /// ControlLine that commbines label and time picker control.
    /// </summary>
    public class TimePickerLine : ControlLine
    {
        /// <summary>
        /// The default two-way binding mode lets a bound source receive picker edits without
        /// stating a mode.
        /// </summary>
        public static readonly BindableProperty TimeProperty = BindableProperty.Create(propertyName: nameof(Time),
            returnType: typeof(TimeSpan),
            declaringType: typeof(TimePickerLine),
            defaultValue: new TimeSpan(),
            defaultBindingMode: BindingMode.TwoWay);
        private BorderlessTimePicker control;

        public TimeSpan Time
        {
            get { return (TimeSpan)GetValue(TimeProperty); }
            set
            {
                // Equal values return early, so no PropertyChanged is raised and the picker is not
                // rewritten.
                if (TimeSpan.Equals(Time, value)) return;

                SetValue(TimeProperty, value);
                OnPropertyChanged();
            }
        }

        public override bool SetWidthRequest => false;

        public override bool HasArrow => true;

        protected override View GetChildControl()
        {
            // The picker is created once and reused, so only one Unfocused handler is ever
            // attached.
            if (control is null)
            {
                control = new BorderlessTimePicker();
                control.Unfocused += (a, b) =>
                {
                    // Time takes the picker's value only when focus leaves it.
                    Time = control.Time;
                };
            }
            return control;
        }


        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Time))
            {
                if (!(control is null))
                    control.Time = Time;
            }
        }
    }
}
