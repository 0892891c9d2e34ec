using System.Runtime.Serialization;

namespace FoodJournal.Framework.Models
{
    /// <summary>
    /// A daily target for one nutrient, kept in UserSettings. The nutrient is stored by its name.
    /// </summary>
    [DataContract]
    public class DailyGoal
    {
        [DataMember]
        public string Property
        {
            get { return NutritionPoint?.Name ?? NutritionPoint.None.Name; }
            set { NutritionPoint = NutritionPoint.GetByName(value); }
        }

        public NutritionPoint NutritionPoint { get; set; }

        [DataMember]
        public float? Goal { get; set; }
    }
}
