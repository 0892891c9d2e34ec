/*
 * Concrete day view that shows only the loaded day's meals inline, without neighbouring-day
 * tokens, and tells a split layout to open search for the last activated date and period.
 */
using System;
using FoodJournal.Framework.Performance;
using FoodJournal.Helpers;
using FoodJournal.Models;
using FoodJournal.Pages.Today;
using FoodJournal.PageModels.Base;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using System.Windows.Input;
using FreshMvvm;
using FoodJournal.MvvmHelpers;

namespace FoodJournal.PageModels.Today
{
	[BootLimit(1)]
	public class MealListPageModel : MealCollectionPageModel, ISplitMasterPage
	{
		/// <summary>
		/// Builds a new command on each read, routed to the shared edit dispatcher.
		/// </summary>
		public ICommand EditEntryCommand { get { return new SafeCommand<EntryModel>(ExecuteEditEntryCommand); } }

		public MealListPageModel()
		{
			Inline = true;
			LoadSurroundingTokens = false;
		}

		public override void ActivateMealAfterLoad(DateTime date, Period period)
		{

		}

		public Tuple<System.Type, object> GetDefaultDetailPageModelTypeAndData()
		{
			return new Tuple<Type, object>(typeof(SearchPageModel), new Tuple<DateTime, Period>(LastDate, LastPeriod));
		}
	}
}
