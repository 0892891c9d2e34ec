using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FoodJournal.Controls.Animations
{
	public class Show : AnimationBase
	{
		protected async override void Invoke(View sender)
		{
			await Task.Delay((int) (Start*Duration));
			// Opacity is restored together with IsVisible because Hide and FadeOut leave the view
			// at opacity zero.
			TargetObject.Opacity = 1; // make it visible first
			TargetObject.IsVisible = true;
			TargetObject.TranslationY = 0; //only set this back in the target animation, because the source animation gets started before the target animation, otherwise the transition would get messed up
		}
	}
}
