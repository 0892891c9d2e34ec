/*
 * Holds one exercise entry: an icon, display text in two unit variants, speed in both kph and mph,
 * intensity, duration and optional distance. Callers choose text and speed by the user's
 * HeightUnit. Centimeter selects the km variants, and every other unit selects the mph ones. Three
 * constructors fill the entry from a Workout, from a name plus specification with a fixed MET, or
 * from a name with paired speeds. Each sets SortKey differently, and the Workout one leaves it
 * unset.
 */
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Utils;

namespace FoodJournal.Framework.Models
{
    public class Exercise
    {
        public ExerciseIcon Icon;
        public string TextKM;
        public string TextMPH;

        public const int DefaultMinutes = 15;

        /// <summary>
        /// Adds the specification in parentheses only when it is non-empty. For example, "Running"
        /// with "6 mph" gives "Running (6 mph)", while null or "" returns the name alone.
        /// </summary>
        public string MakeText(string Exercise, string Specification)
        {
            if (!string.IsNullOrEmpty(Specification))
            {
                return string.Format("{0} ({1})", Exercise, Specification);
            }

            return Exercise;
        }

        public string GetText(HeightUnit HeightUnit)
        {
            switch (HeightUnit)
            {
                case HeightUnit.Centimeter:
                    return TextKM;

                default:
                case HeightUnit.FeetAndInches:
                    return TextMPH;
            }
        }

        /// <summary>
        /// For non-centimeter units the result is derived from MPH divided by
        /// Conversion.MilePerKilometer instead of being read from KPH. Both paths agree only when
        /// MPH equals KPH times MilePerKilometer, which is how the Workout constructor sets them.
        /// </summary>
        public float GetKph(HeightUnit HeightUnit)
        {
            switch (HeightUnit)
            {
                case HeightUnit.Centimeter:
                    return KPH;

                default:
                case HeightUnit.FeetAndInches:
                    return MPH / Conversion.MilePerKilometer;
            }
        }

        public bool METOverridden;
        public float? MET;
        /// <summary>
        /// Starts at DefaultMinutes, and only the Workout constructor replaces it.
        /// </summary>
        public float Minutes = DefaultMinutes;
        public bool HasDistance;
        public float KPH;
        public float MPH;
        public float? Distance;

        public string SortKey;

        public Exercise()
        {
        }

        public Exercise(Workout workout)
        {
            this.Icon = workout.Icon;
            this.TextKM = this.TextMPH = workout.Text;
            this.METOverridden = workout.METOverriden;
            this.MET = workout.MET;
            this.Minutes = workout.Minutes;
            this.HasDistance = workout.ShowDistance;
            this.Distance = workout.Distance;
            // When the workout has no Kph, KPH and MPH both stay 0.
            if (workout.Kph.HasValue)
            {
                this.KPH = workout.Kph.Value;
                this.MPH = workout.Kph.Value * Conversion.MilePerKilometer;
            }
        }

        public Exercise(ExerciseIcon icon, string Exercise, string Specification, float MET, bool HasDistance)
        {
            this.Icon = icon;
            this.TextKM = this.TextMPH = MakeText(Exercise, Specification);
            this.MET = MET;
            this.HasDistance = HasDistance;
            this.SortKey = Exercise;
        }

        public Exercise(ExerciseIcon icon, string Exercise, float KPH, float MPH, string skph, string smph)
        {
            this.Icon = icon;
            this.KPH = KPH;
            this.MPH = MPH;
            this.TextKM = MakeText(Exercise, skph);
            this.TextMPH = MakeText(Exercise, smph);
            this.HasDistance = true;

            // The "00" format pads speed to at least two integer digits, so 6 gives "Running 06"
            // and 12 gives "Running 12", and string order then matches numeric order below 100.
            this.SortKey = string.Format("{0} {1:00}", Exercise, KPH);
        }
    }
}
