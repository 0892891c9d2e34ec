/*
 * Defines the page model for an empty meal; it adds no fields, properties or logic of its own, so
 * all behavior comes from BasePageModel, and its only addition is the BootLimit attribute with an
 * argument of 1.
 */
using FoodJournal.BL;
using FoodJournal.PageModels.Base;
using Device = Xamarin.Forms.Device;
using FoodJournal.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.Framework.Models;
using Xamarin.Forms;
using FreshMvvm;
using FoodJournal.Pages;
using FoodJournal.Framework.Enums;
using FoodJournal.BL.Dialog;
using FoodJournal.BL.Language;
using FoodJournal.BL.Pictures;
using FoodJournal.Helpers;
using FoodJournal.Resources;
using FoodJournal.Services;
using FoodJournal.Database.Vision;
using FoodJournal.Database;
using FoodJournal.Models.BarCodes;
using static FoodJournal.Resources.AppResources;
using FoodJournal.Framework.Performance;

namespace FoodJournal.PageModels.Today
{
    [BootLimit(1)]
    public class EmptyMealPageModel : BasePageModel
    {
        public EmptyMealPageModel() : base()
        {
        }
    }
}
