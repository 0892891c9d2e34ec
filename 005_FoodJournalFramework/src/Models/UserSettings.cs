/*
 * Serializable user settings stored through DataContract: goals, units, reminders and weekly email
 * report options. Daily nutrition goals live only in the DailyGoals list, and the
 * selected-property helpers read and change that list directly. SelectedNutritionPoint is not
 * serialized; SelectedTotal stores its name instead and restores it through
 * NutritionPoint.GetByName. DailyGoals must be non-null before any helper runs, because each one
 * dereferences it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Structs;

namespace FoodJournal.Framework.Models
{
	[DataContract]
	public class UserSettings
	{
		[DataMember]
		public string UserID { get; set; }

		[DataMember]
		public OnboardingGoal OnboardingGoal { get; set; }

		[DataMember]
		public Program Program { get; set; }

		[DataMember]
		public string OnboardingGoalText { get; set; }

		[DataMember]
		public string GoalDescription { get; set; }

		[DataMember]
		public DateTime GoalDate { get; set; }

		/// <summary>
		/// This is a field rather than a property, but DataContract serializes it the same way. It
		/// starts at MinValue, which is earlier than any real time.
		/// </summary>
		[DataMember]
		public DateTime FeedbackDisabledTillUTC = DateTime.MinValue;

		[DataMember]
		public List<DailyGoal> DailyGoals { get; set; }

		[DataMember]
		public List<Period> SelectedMeals { get; set; }

		[DataMember]
		public bool ShowMealTime { get; set; }

		[DataMember]
		public bool ShowNutritionDetails { get; set; }

		[DataMember]
		public String SelectedTotal // use as a JSON property only
		{
			// Falls back to NutritionPoint.None's name when no point is selected.
			get { return SelectedNutritionPoint?.Name ?? NutritionPoint.None.Name; }
			set { SelectedNutritionPoint = NutritionPoint.GetByName(value); }
		}

		/// <summary>
		/// Not a DataMember, so it is saved and restored only through SelectedTotal.
		/// </summary>
		public NutritionPoint SelectedNutritionPoint { get; set; }

		[DataMember]
		public int AgeWhenGoalsSet { get; set; }

		[DataMember]
		public Gender Gender { get; set; }

		[DataMember]
		public ExerciseFrequency ExerciseFrequency { get; set; }

		[DataMember]
		public float LastWeight { get; set; }

		[DataMember]
		public DateTime LastWeightDate { get; set; }

		[DataMember]
		public DateTime WeeklyReportLastOffered { get; set; } = DateTime.MinValue;

		[DataMember]
		public float TargetWeight { get; set; }

		[DataMember]
		public HeightUnit HeightUnit { get; set; }

		[DataMember]
		public float Height { get; set; }

		[DataMember]
		public WeightUnit WeightUnit { get; set; }

		[DataMember]
		public bool AdsOnlyMode;

		[DataMember]
		public EnergyUnit EnergyUnit { get; set; }

		[DataMember]
		public PortionSizeUnit PortionSizeUnit { get; set; }

		[DataMember]
		public List<ReminderData> Reminders { get; set; }

		[DataMember]
		public ReminderFrequency ReminderFrequency { get; set; }

		[DataMember]
		public bool IsRemindersRequested { get; set; }

		[DataMember]
		public string EmailAddress { get; set; }

		[DataMember]
		public string AdditionalToEmails { get; set; }

		[DataMember]
		public bool IsRepliesEnabled { get; set; }

		[DataMember]
		public string FromName { get; set; }

		[DataMember]
		public string FromEmail { get; set; }

		[DataMember]
		public bool WeeklyReportsEnabled { get; set; }

		[DataMember]
		public bool OccasionalUpdatesEnabled { get; set; }

		[DataMember]
		public string WeeklyReportEnabledDateTime { get; set; }

		[DataMember]
		public string WeeklyReportEnabledDateTimeUTC { get; set; }

		[DataMember]
		public DayOfWeek WeeklyReportDayOfWeek { get; set; }

		[DataMember]
		public TimeSpan WeeklyReportTimeOfDay { get; set; }

		[DataMember]
		public bool WeeklyReportIncludeEntries { get; set; }

		[DataMember]
		public bool WeeklyReportIncludeSomeoneElse { get; set; }

		public List<NutritionPoint> SelectedProperties { get
			{
				// Returns the distinct points that have a goal entry, leaving out None. For
				// example, entries for Protein, Protein and None give [Protein].
				return DailyGoals.Where(g => g.NutritionPoint != NutritionPoint.None).Select(g => g.NutritionPoint).Distinct().ToList();
			}}

		public void AddSelectedProperty(NutritionPoint nutritionPoint)
		{
			// Adds an entry with no Goal value. Calling it twice adds a duplicate, which
			// SelectedProperties hides.
			DailyGoals.Add(new DailyGoal { NutritionPoint = nutritionPoint });
		}

		public void DeleteProperty(NutritionPoint nutritionPoint)
		{
			// Removes every entry for the point, duplicates included.
			DailyGoals.RemoveAll(g => g.NutritionPoint == nutritionPoint);
		}

		public float? GetDailyTarget(NutritionPoint nutritionPoint)
		{
			// Returns the first matching entry's Goal. It is null both when there is no entry and
			// when the entry has no goal.
			return DailyGoals.FirstOrDefault(g => g.NutritionPoint == nutritionPoint)?.Goal;
		}

		public void SetDailyGoal(NutritionPoint nutritionPoint, float? goal)
		{
			// A null goal removes every entry for the point instead of storing null.
			if (goal.HasValue)
			{
				DailyGoal existing = DailyGoals.FirstOrDefault(g => g.NutritionPoint == nutritionPoint);
				// Only the first matching entry is updated; any later duplicates keep their old
				// goal.
				if (existing == null)
					DailyGoals.Add(new DailyGoal { NutritionPoint = nutritionPoint, Goal = goal });
				else existing.Goal = goal;
			}
			else
				DeleteProperty(nutritionPoint);
		}
	}
}
