/*
 * Declares CommentsTemplate, an internal class with no fields, methods or constructors.
 */
using FoodJournal.BL.ViewModel;
using FoodJournal.Framework;
using FoodJournal.Framework.Utils;
using FoodJournal.Helpers;
using FoodJournal.Resources;
using Xamarin.Forms;

namespace FoodJournal.PageModels.Base
{
    class CommentsTemplate
    {
    }
}
