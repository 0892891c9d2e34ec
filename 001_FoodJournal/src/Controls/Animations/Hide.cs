using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FoodJournal.Controls.Animations
{
	public class Hide : AnimationBase
	{
		protected async override void Invoke(View sender)
		{
			// There is no fade: the view disappears at once after the Start delay.
			await Task.Delay((int) (Start*Duration));
			TargetObject.IsVisible = false;
			TargetObject.Opacity = 0; // set the opacity back so the Triggers work afterwards
		}
	}
}
