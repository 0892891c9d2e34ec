/*
 * Async contract for meal data. It covers the periods used on a date, whether a period has data, a
 * day's total for one nutrition point, recent foods for a period, recipes, adding entries and
 * reading a period's entries. PeriodHasData writes its parameter as Enums.Period, which is the
 * same type as Period elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Structs;

namespace FoodJournal.Framework
{
	public interface IMealRepository
	{
		Task<List<Period>> GetDatePeriods(DateTime date);

		Task<bool> PeriodHasData(DateTime date, Enums.Period period);

		Task<SingleIfTotal> GetPropertyTotal(DateTime date, NutritionPoint nutritionPoint);

		Task<List<SearchResult>> GetRecentFoodItems(Period period);

		Task<IEnumerable<Recipe>> GetAllRecipes();

		Task UpsertRecipe(Recipe recipe);

		Task AddEntry(Entry entry);

		Task<List<Entry>> GetPeriodEntries(DateTime date, Period period, bool useCache);
	}
}
