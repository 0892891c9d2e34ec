using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FoodJournal.Controls
{
    /// <summary>
    /// A time picker (borderless is a platform look) whose SafeTime mirrors Time but never passes
    /// on a value outside one day, which Time would reject with an exception.
    /// </summary>
    public class BorderlessTimePicker : TimePicker
    {
        public static readonly BindableProperty SafeTimeProperty = BindableProperty.Create(nameof(SafeTime), typeof(TimeSpan), typeof(BorderlessTimePicker),
            default(TimeSpan), BindingMode.TwoWay, propertyChanged: OnSafeTimeChanged);

        public TimeSpan SafeTime
        {
            get => (TimeSpan)GetValue(SafeTimeProperty);
            set => SetValue(SafeTimeProperty, value);
        }

        private static void OnSafeTimeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var time = (TimeSpan)newValue;
            if (time >= TimeSpan.Zero && time.TotalDays < 1)
                ((BorderlessTimePicker)bindable).Time = time;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == TimeProperty.PropertyName)
                SafeTime = Time;
        }
    }
}
