using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FoodJournal.Controls.Animations
{
	public class FadeIn : AnimationBase
	{
		protected async override void Invoke(View sender)
		{
			var animationView = TargetObject; // this object does not exist anymore when called in next task
			animationView.Opacity = 0; // make it invisible first
			// The view is held at opacity zero during the delay, so it does not show before fading
			// in.
			await Task.Delay((int) (Start*Duration));
			await animationView.FadeTo(1, Duration);
		}
	}
}
