/*
 * Synchronous local store for the journal. Per date and period it holds times, notes, nutrition
 * values and entries. It also holds weight measurements, workouts, recipes, recent and common
 * foods, user settings and app stats. Food search is two steps: GetSearchTerms builds terms, which
 * then go to SearchFoodItems or SearchRecipes. UserSettings and AppStats are exposed as get-only
 * objects and are written back through their parameterless Save methods, so a caller that changes
 * them must call the matching Save for the change to be stored.
 */
using System;
using System.Collections.Generic;

using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Structs;

namespace FoodJournal.Framework.Interfaces
{
	public interface ILocalStorage
	{
		void SetPeriodTime(DateTime date, Period period, TimeSpan time);

		void SetPeriodNote(DateTime date, Period period, string note);

		TimeSpan GetPeriodTime(DateTime date, Period period);

		string GetPeriodNote(DateTime date, Period period);
		/// <summary>
		/// A period's value and the day's total both come back as SingleIfTotal, for one nutrition
		/// point at a time.
		/// </summary>
		SingleIfTotal GetPeriodPropertyValue(DateTime date, Period period, NutritionPoint nutritionPoint);

		SingleIfTotal GetPropertyTotal(DateTime date, NutritionPoint nutritionPoint);

		List<Period> GetDatePeriods(DateTime date);

		List<Entry> GetPeriodEntries(DateTime date, Period period);

		bool PeriodHasData(DateTime date, Period period);

		void AddEntry(Entry entry);

		void UpdateEntry(Entry entry);

		void DeleteEntry(Entry entry);

		int RebuildRecentFoodItems();
		SearchTerms GetSearchTerms(string searchString);
		IEnumerable<SearchResult> GetRecentFoodItems(Period mealtime);
		IEnumerable<SearchResult> GetCommonFoodItems(Period mealtime);
		IEnumerable<SearchResult> SearchFoodItems(SearchTerms terms);

		/// WeightMeasurement
		IEnumerable<WeightMeasurement> AllWeightMeasurements();
		WeightMeasurement FindWeightMeasurement(DateTime date);
		/// <summary>
		/// Upsert inserts a measurement or replaces the existing one. Lookup and removal go through
		/// FindWeightMeasurement and DeleteWeightMeasurement.
		/// </summary>
		void UpsertWeightMeasurement(WeightMeasurement weightMeasurement);
		void DeleteWeightMeasurement(WeightMeasurement weightMeasurement);

		/// Workout
		List<Workout> GetDateWorkouts(DateTime date);
		IEnumerable<Workout> AllWorkouts();
		void UpsertWorkout(Workout Workout);
		void DeleteWorkout(Workout Workout);

		IEnumerable<Exercise> GetRecentExercises();

		/// Recipe
		IEnumerable<Recipe> AllRecipes();
		Recipe FindRecipe(string Text);
		IEnumerable<Recipe> SearchRecipes(SearchTerms terms);
		void UpsertRecipe(Recipe recipe);
		void DeleteRecipe(Recipe recipe);

		UserSettings UserSettings { get; }
		void SaveUserSettings();


		AppStats AppStats { get; }
		void SaveAppStats();

		string GetDateXML(DateTime date);
		void AddMilestone(MilestoneData milestone);
		void SaveTraceFile(string Key, string Content);
		void DeleteProcessedMilestone(Guid EventUniqueID, DateTime date);
		void UpdateFile(string Folder, string Filename, string Content, DateTime Changed);
		void ResetAfterLogOut();
		bool HasDateCached(DateTime date);
	}
}
