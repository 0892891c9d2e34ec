/*
 * Sets up the phone variant of the meal collection page, where Position indexes the Periods list
 * of meal models. Moving to a token or Period.None slot calls ActivateMealAsync and turns
 * animation off. Moving to a loaded meal selects its tab in the header from SetHeader for that
 * date and turns animation on.
 */
using System;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Performance;

namespace FoodJournal.PageModels.Today
{
	[BootLimit(1)]
	public class PhoneMealContainerPageModel : MealCollectionPageModel
	{
		public PhoneMealContainerPageModel() : base()
		{
			LoadSurroundingTokens = true;
			Inline = false;
			ShouldAnimate = false;
		}

		public override void ActivateMealAfterLoad(DateTime date, Period period)
		{
			// There is no break, so if several slots match, the last one wins.
			for (int i = 0; i < Periods.Count; i++)
			{
				if (Periods[i].Date == date && Periods[i].Period == period)
				{
					Position = i;
				}
			}
		}

		int position;
		public int Position
		{
			get
			{
				return position;
			}
			set
			{
				if (position == value)
				{
					return;
				}
				position = value;
				RaisePropertyChanged(nameof(Position));

				try
				{
					// Slot 0 and negative positions are stored and announced but never activate or
					// select anything.
					if (position <= 0)
					{
						return;
					}

					MealViewModel m = null;
					if (Periods != null && Periods.Count > position)
					{
						m = Periods[position];
					}

					if (m == null)
					{
						return;
					}

					if (m.Period == Period.None || m.IsToken)
					{
						Session.RecordTrace("PhoneMealContainer.Position", $"Position {position}");

						ActivateMealAsync(m.Date, m.Period);

						ShouldAnimate = false;
					}
					else
					{
						SetHeader(m.Date).SelectPeriod(m.Period);

						ShouldAnimate = true;
					}
				}
				catch (Exception ex)
				{
					Logger.Warning(ex, "Position");
				}
				return;
			}
		}

		bool shouldAnimate;
		public bool ShouldAnimate
		{
			get
			{
				return shouldAnimate;
			}
			set
			{
				if (shouldAnimate == value)
				{
					return;
				}
				shouldAnimate = value;
				RaisePropertyChanged(nameof(ShouldAnimate));
			}
		}
	}
}
