/*
 * Chart entry for one nutrition point, captioned by its localized text; the constructor creates
 * its graph data from the point and an index.
 */
using FoodJournal.Framework.Models;
using FoodJournal.Helpers;

namespace FoodJournal.Models
{
    public class ReportChartModel : BaseModel
    {
        /// <summary>
        /// Public field: reassigning it changes what Caption returns, but no notice is raised.
        /// </summary>
        public NutritionPoint Property;

        private GraphModel data;
        public GraphModel Data {
            get => data;
            set {
                if (Equals(data, value)) return;
                data = value;
                OnPropertyChanged(nameof(Data));
            }
        }
        public string Caption => Property.GetLocalizedText();

        public ReportChartModel(NutritionPoint property, int index)
        {
            Property = property;
            Data = new GraphModel(property, index);
        }
    }
}
