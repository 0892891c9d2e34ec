/*
 * Synchronous load and save pairs for each stored dataset: settings, app stats, per-date data,
 * recent foods, weight measurements, recipes, workouts and per-date stats. Saving a date and
 * exporting it as XML both take a list of periods alongside the date data. Food search is two
 * steps: GetSearchTerms turns a query into SearchTerms, and SearchFoodItems takes those terms.
 * Server change times are read and written per folder and filename, next to a consistency check on
 * content and SaveFile, which writes raw content together with its change time.
 */
using System;
using System.Collections.Generic;

using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;

namespace FoodJournal.Framework.Interfaces
{
	public interface IDataRepository
	{
		UserSettings LoadSettings();
		void SaveSettings(UserSettings userSettings);

		AppStats LoadAppStats();
		void SaveAppStats(AppStats appStats);

		DateData LoadDate(DateTime date);
		void SaveDate(DateData dateData, List<Period> SelectedPeriods);

		string GetXmlForDate(DateData dateData, List<Period> SelectedMeals);

		SearchTerms GetSearchTerms(string Query);
		IEnumerable<SearchResult> GetCommonFoodItems(Period mealtime);
		IEnumerable<SearchResult> SearchFoodItems(SearchTerms terms);

		RecentItemData LoadRecentFoodItems();
		void SaveRecentFoodItems(RecentItemData data);

		List<WeightMeasurement> LoadWeightMeasurements();
		void SaveWeightMeasurements(List<WeightMeasurement> measurements);

		List<Recipe> LoadRecipes();
		void SaveRecipes(List<Recipe> recipes);

		List<Workout> LoadWorkouts();
		void SaveWorkouts(List<Workout> workouts);

		Stats LoadStats(DateTime date);
		void SaveStats(Stats stats, DateTime date, string Version);

		DateTime? GetServerFileChangedUTC(string Folder, string Filename);
		void SetServerFileChangedUTC(string Folder, string Filename, DateTime? ChangedUTC);
        bool IsDataFileConsistent(string Folder, string Filename, string Content);

        void SaveFile(string Folder, string Filename, string Content, DateTime ChangedUTC);
	}
}
