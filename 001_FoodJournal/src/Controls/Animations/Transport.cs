/*
 * Slides a view vertically. It jumps to TranslationY Begin at once, waits Start × Duration
 * milliseconds, then moves to Begin + Height over Duration with cubic easing.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FoodJournal.Controls.Animations
{
	public class Transport : AnimationBase
	{
		public double Height;
		public double Begin;

		protected async override void Invoke(View sender)
		{
			var animationView = TargetObject; // this object does not exist anymore when called in next task
			animationView.TranslationY = this.Begin;
			await Task.Delay((int) (Start*Duration));

			Animation animation = new Animation();
			// e.g. Begin 0 and Height 50 leave the view 50 units lower.
			animation.Add(0, 1, new Animation(
				callback: v => animationView.TranslationY = v,
				start: this.Begin,
				end: this.Begin + this.Height,
				easing: Easing.CubicInOut
				)
			);
			animation.Commit(animationView, "Transport", rate: 16, length: Duration);
		}
	}
}
