/*
 * Shakes a view horizontally after a delay of Start × Duration milliseconds. Go sets the target
 * and runs the shake directly from code, without a trigger.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FoodJournal.Controls.Animations
{
	public class Shake : AnimationBase
	{
		const int Movement = 5;

		public void Go(View view)
		{
			TargetObject = view;
			Invoke(view);
		}

		protected async override void Invoke(View sender)
		{
			var animationView = TargetObject; // this object does not exist anymore when called in next task
			await Task.Delay((int) (Start*Duration));

			// Six back-to-back segments, each 15% of Duration, jolt the view 5 units right, left,
			// right and so on, each easing back to where it started. The last 10% has no movement.
			var a = new Animation();
			// Start and end values are read once, when each segment is built, so the shake centres
			// on the TranslationX the view has at that moment.
			a.WithConcurrent(f => animationView.TranslationX = f,
				start: animationView.TranslationX + Movement,
				end: animationView.TranslationX,
				easing: Easing.CubicIn,
				beginAt: 0,
				finishAt: 0.15
			);
			a.WithConcurrent(f => animationView.TranslationX = f,
				start: animationView.TranslationX - Movement,
				end: animationView.TranslationX,
				easing: Easing.CubicInOut,
				beginAt: 0.15,
				finishAt: 0.3
			);
			a.WithConcurrent(f => animationView.TranslationX = f,
				start: animationView.TranslationX + Movement,
				end: animationView.TranslationX,
				easing: Easing.CubicInOut,
				beginAt: 0.3,
				finishAt: 0.45
			);
			a.WithConcurrent(f => animationView.TranslationX = f,
				start: animationView.TranslationX - Movement,
				end: animationView.TranslationX,
				easing: Easing.CubicInOut,
				beginAt: 0.45,
				finishAt: 0.6
			);
			a.WithConcurrent(f => animationView.TranslationX = f,
				start: animationView.TranslationX + Movement,
				end: animationView.TranslationX,
				easing: Easing.CubicInOut,
				beginAt: 0.6,
				finishAt: 0.75
			);
			a.WithConcurrent(f => animationView.TranslationX = f,
				start: animationView.TranslationX - Movement,
				end: animationView.TranslationX,
				easing: Easing.CubicOut,
				beginAt: 0.75,
				finishAt: 0.9
			);

			// rate 16 is the number of milliseconds between frames; e.g. Duration 300 gives 45 ms
			// per jolt.
			a.Commit(animationView, "Shake", rate: 16, length: Duration);
		}
	}
}
