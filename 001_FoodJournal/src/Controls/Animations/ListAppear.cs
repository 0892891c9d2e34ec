using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using FoodJournal.Controls.Containers;

namespace FoodJournal.Controls.Animations
{
	public class ListAppear : AnimationBase
	{
		public View TargetLocationObject { get; set; }

		protected override void Invoke(View sender)
		{
			var animationView = TargetObject as ItemsContainer; // this object does not exist anymore when called in next task

		var durationOffset = 0.1; //% of extra delay between first and last item animation
			int count = 0;
			foreach (var view in animationView.ChildCells())
			{
				view.Opacity = 0; // make it invisible first
				// Each cell starts 0.1 of Duration after the one before; with 300 ms the third
				// cell waits 60 ms longer than the first.
				AnimateOne(view, Start + durationOffset * (count++));
			}
		}

		async void AnimateOne(View Cell, double Start)
		{
			await Task.Delay((int) (Start * Duration));
			await Cell.FadeTo(1, Duration, Easing.CubicInOut);
		}
	}
}
