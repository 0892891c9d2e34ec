/*
 * Maps each entry model in the list to the cell type that draws it. The constructor builds one
 * DataTemplate per cell type, once. OnSelectTemplate then picks among them by the item's runtime
 * type, so every item of the same model type gets the same template instance.
 */
using Xamarin.Forms;
using FoodJournal.Models;

namespace FoodJournal.Controls.Cells
{
    public class EntryCellTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate timeTemplate;
        private readonly DataTemplate fooditemTemplate;
        private readonly DataTemplate noteTemplate;
        private readonly DataTemplate adTemplate;
        private readonly DataTemplate addButtonTemplate;
        private readonly DataTemplate nothingSelectedTemplate;
        private readonly DataTemplate workoutTemplate;

        public EntryCellTemplateSelector()
        {
            this.timeTemplate = new DataTemplate(typeof(EntryCellTime));
            this.fooditemTemplate = new DataTemplate(typeof(EntryCellFoodItem));
            this.noteTemplate = new DataTemplate(typeof(EntryCellNote));
            this.adTemplate = new DataTemplate(typeof(EntryCellAdvertisement));
            this.addButtonTemplate = new DataTemplate(typeof(EntryCellAddButton));
            this.nothingSelectedTemplate = new DataTemplate(typeof(EntryCellNothingSelected));
            this.workoutTemplate = new DataTemplate(typeof(EntryCellWorkout));
        }

        /// <summary>
        /// The cases are tested in order. An item that matches none of the listed model types, null
        /// included, falls through to the food item template.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            switch (item)
            {
                case EntryModelTime _:
                    return this.timeTemplate;
                case EntryModelNote _:
                    return this.noteTemplate;
                case EntryModelAd _:
                    return this.adTemplate;
                case EntryModelAdd _:
                    return this.addButtonTemplate;
                case EntryModelNothingSelected _:
                    return this.nothingSelectedTemplate;
                case EntryModelWorkout _:
                    return this.workoutTemplate;
                // This fallback is the only path to the food item template.
                default:
                    return this.fooditemTemplate;
            }
        }
    }
}
