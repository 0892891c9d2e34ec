/*
 * Shared trigger-animation settings: subclasses wait Start × Duration milliseconds, then animate
 * TargetObject for Duration.
 */
using Xamarin.Forms;

namespace FoodJournal.Controls.Animations
{
	public abstract class AnimationBase : TriggerAction<View>
	{
		public View TargetObject { get; set; }
		public double Start { get; set; }
		public uint Duration { get; set; } = 300;
	}
}
