/*
 * Looks up a numbered color (1 to 4, otherwise gray) in the application resources and lightens it
 * toward white by pct/range, clamping each channel to 0 through 1.
 */
using Xamarin.Forms;

namespace FoodJournal.Helpers
{
	public static class StandardPropertyColor
	{
		
		/// <summary>
		///  Obtains a property's standard color from the application resources, falling back to gray.
		/// </summary>
		public static Color GetColor(int index)
		{
			var resdic = Application.Current.Resources;
 
            switch (index)
			{
				case 1:
					return (Color)resdic["PropertyColor1"];
				case 2:
					return (Color)resdic["PropertyColor2"];
				case 3:
					return (Color)resdic["PropertyColor3"];
				case 4:
					return (Color)resdic["PropertyColor4"];
				default:
					return (Color)resdic["Gray"];
			}
		}

		private static double MakeColor(double refval, float pct)
		{
			// Moves a channel that fraction of the way to 1, e.g. 0.2 with pct 0.5 gives 0.2 + 0.8
			// * 0.5 = 0.6, and a fraction outside 0..1 gets clamped.
			var color = refval + ((1 - refval) * pct);
			return (color < 0) ? 0 : ((color > 1) ? 1 : color);
		}

		public static Color GetShade(int index, int pct, int range)
		{
			var refcolor = GetColor(index);
			var xpct = (float)pct / range;
			return new Color(MakeColor(refcolor.R, xpct), MakeColor(refcolor.G, xpct), MakeColor(refcolor.B, xpct));
		}
	}
}
