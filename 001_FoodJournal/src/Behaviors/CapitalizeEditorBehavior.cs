/*
 * Upper-cases the first character of an attached Editor's text on every edit and leaves the rest
 * unchanged. It subscribes to TextChanged on attach and unsubscribes on detach.
 */
using System;
using Xamarin.Forms;

namespace FoodJournal.Behaviors
{
	public class CapitalizeEditorBehavior : Behavior<Editor>
	{
		protected override void OnAttachedTo(Editor bindable)
		{
			BindingContext = bindable.BindingContext;
			base.OnAttachedTo(bindable);
			bindable.TextChanged += HandleTextChanged;
		}

		protected override void OnDetachingFrom(Editor bindable)
		{
			bindable.TextChanged -= HandleTextChanged;
		}

		void HandleTextChanged(object sender, TextChangedEventArgs e)
		{
			Editor ed = sender as Editor;
			if (ed != null)
			{
				// Writing Text back raises TextChanged again, but that second pass produces the
				// same string, e.g. "apple" becomes "Apple" and stays "Apple".
				ed.Text = CapitalizeFirstLetter(ed.Text);
			}
		}

		public string CapitalizeFirstLetter(string s)
		{
			if (string.IsNullOrEmpty(s))
				return s;
			if (s.Length == 1)
				return s.ToUpper();
			return s.Remove(1).ToUpper() + s.Substring(1);
		}
	}
}
