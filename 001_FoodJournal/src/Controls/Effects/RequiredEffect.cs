/*
 * An attached Message property that gives a view a RequiredFunctionEffect and keeps the effect's
 * message in step with it. The effect is added on the first change and reused afterwards, so a
 * view never holds two.
 */
using System.Linq;
using Xamarin.Forms;

namespace FoodJournal.Controls.Effects
{
    public static class RequiredEffect
    {
        /// <summary>
        /// The empty default makes the first bound value, null included, add the effect.
        /// </summary>
        public static readonly BindableProperty MessageProperty =
            BindableProperty.CreateAttached("Message", typeof(string), typeof(RequiredEffect), string.Empty, propertyChanged: OnMessageChanged);

        public static string GetMessage(BindableObject view) => (string)view.GetValue(MessageProperty);

        public static void SetMessage(BindableObject view, string value) => view.SetValue(MessageProperty, value);

        static void OnMessageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Bindables that are not views are ignored.
            if (!(bindable is View view))
                return;

            var effect = view.Effects.OfType<RequiredFunctionEffect>().FirstOrDefault();
            if (effect == null)
                view.Effects.Add(effect = new RequiredFunctionEffect());

            // An empty string is stored as null, so both empty and null mark the view as valid.
            effect.Message = string.IsNullOrEmpty((string)newValue) ? null : (string)newValue;
        }
    }
}
