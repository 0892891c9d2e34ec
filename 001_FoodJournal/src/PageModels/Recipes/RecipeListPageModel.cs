/*
 * Keeps an observable list of recipe entries in step with storage for a split master page. Refresh
 * runs on Init, each time the view appears, and when a data message names the Recipes file. It
 * first drops entries whose recipe is no longer stored. It then adds or recalculates entries,
 * reorders them to storage order and notifies HasEntries. The add and edit commands push the
 * recipe page and, on UWP only, change whether the add button shows.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using FoodJournal.Framework.Models;
using FoodJournal.Messages;
using FoodJournal.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;

using Xamarin.Forms;
using FoodJournal.BL.UserInteraction;

namespace FoodJournal.PageModels.Recipes
{
    public class RecipeListPageModel : BasePageModel, ISplitMasterPage
    {
        public ObservableCollection<EntryModelRecipe> Items { get; } = new ObservableCollection<EntryModelRecipe>();

        private bool showAddButton = true;
        public bool ShowAddButton
        {
            get => showAddButton;
            set
            {
                if (showAddButton == value)
                {
                    return;
                }

                showAddButton = value;
                RaisePropertyChanged(nameof(ShowAddButton));
            }
        }

        public bool HasEntries
        {
            get { return Items.Count > 0; }
        }

        /// <summary>
        /// A new SafeCommand is built on every read of this property. On UWP the add button is
        /// hidden here, and editing or the view reappearing shows it again.
        /// </summary>
        public ICommand AddEntryCommand => new SafeCommand(() =>
        {
            Session.RecordEvent("RecipeList.AddEntry");
            this.SafePushPageModel<RecipePageModel>();

            if(Device.RuntimePlatform == Device.UWP)
            {
                ShowAddButton = false;
            }
        });



        public ICommand EditEntryCommand => new SafeCommand<EntryModelRecipe>(recipe =>
        {
            Session.RecordEvent("RecipeList.EditEntry");
            this.SafePushPageModel<RecipePageModel>(recipe.Recipe);

            if (Device.RuntimePlatform == Device.UWP)
            {
                ShowAddButton = true;
            }
        });

        public override void Init(object initData)
        {
            base.Init(initData);
            Refresh();
            ShowAddButton = true;
        }

        protected override void OnDataFileChanged(DataMessage dataMessage)
        {
            Session.RecordTrace("RecipeList.OnDataFileChanged");
            base.OnDataFileChanged(dataMessage);

            if (dataMessage.File == DataMessage.DataFile.Recipes)
            {
                Refresh();
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            InterstitialAdsService.Instance.ShowInterstitial(false);

            ShowAddButton = true;
            Refresh();
        }

        private void Refresh()
        {
            var recipes = Storage.AllRecipes().ToList();

            // ToArray takes a snapshot of the matches, so removing items does not change the
            // collection while it is being enumerated.
            foreach (var recipe in Items.Where(p => !recipes.Contains(p.Recipe)).ToArray())
            {
                Items.Remove(recipe);
            }

            // The nutrition point is read once and given to every entry created in this pass.
            var nutritionPoint = UserSettings.SelectedNutritionPoint;

            int i = 0;

            foreach (var recipe in recipes)
            {
                var existing = Items.Where(m => m.Recipe == recipe).FirstOrDefault();
                if (existing == null)
                {
                    // Inserting at i only places a new entry near its storage position, because
                    // existing entries may still be out of order; the second pass fixes the final
                    // order.
                    Items.Insert(i, new EntryModelRecipe(recipe, nutritionPoint));
                }
                else
                {
                    existing.Recalc();
                }
                i++;
            }
            
            i = 0;

            // Moves each entry to the index of its recipe in storage. For example, with storage
            // [A,B,C] and Items [C,A], the first pass gives [C,B,A]. Here A moves to 0, giving
            // [A,C,B], and then B moves to 1, giving [A,B,C].
            foreach (var recipe in recipes)
            {
                var existing = Items.Where(m => m.Recipe == recipe).FirstOrDefault();
                var oloPaikka = Items.IndexOf(existing);
                if (i != oloPaikka)
                {
                    Items.RemoveAt(oloPaikka);
                    Items.Insert(i, existing);
                }

                i++;
            }

            // HasEntries is computed from Items.Count and has no setter, so its change is raised
            // by hand after the list is updated.
            RaisePropertyChanged(nameof(HasEntries));
        }

        public Tuple<Type, object> GetDefaultDetailPageModelTypeAndData()
        {
            return new Tuple<Type, object>(typeof(EmptyRecipePageModel), null);
        }
    }
}
