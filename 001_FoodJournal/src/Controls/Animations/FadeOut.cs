using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FoodJournal.Controls.Animations
{
	public class FadeOut : AnimationBase
	{
		protected async override void Invoke(View sender)
		{
			var animationView = TargetObject; // this object does not exist anymore when called in next task
			animationView.Opacity = 1; // make it visible first
			await Task.Delay((int) (Start*Duration));
			await animationView.FadeTo(0, Duration);
			// After reaching zero opacity the view is also taken out of layout, not just
			// transparent.
			animationView.IsVisible = false; // hide it
		}
	}
}
