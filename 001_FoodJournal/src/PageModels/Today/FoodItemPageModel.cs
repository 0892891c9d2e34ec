/*
 * Backs the screen that edits one food journal entry or recipe ingredient: its name, photos,
 * serving size, nutrition values and, for recipes, the scaled ingredient list and instructions.
 * Init unpacks the passed entry and builds the serving size rows, recipe lists, nutrition rows and
 * photo strips from it. Selecting a serving size or switching the nutrition view rescales every
 * dependent display. Existing meal entries save themselves through a two-second debounced
 * StartSave, while new items are only stored by the Done command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using FoodJournal.BL;
using FoodJournal.BL.Pictures;
using FoodJournal.BL.Utils;
using FoodJournal.Database.V3;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.Helpers;
using FoodJournal.Messages;
using FoodJournal.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.PageModels.Photos;
using FoodJournal.PageModels.Recipes;
using FoodJournal.Resources;
using FoodJournal.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Entry = FoodJournal.Framework.Models.Entry;

namespace FoodJournal.PageModels.Today
{
	public class FoodItemPageModel : BasePageModel
	{
		/// <summary>
		/// Number of serving size rows shown before the list is collapsed behind the more options
		/// action.
		/// </summary>
		private const int defaultCountOfVisibleServingSizes = 4;
		/// <summary>
		/// Decides between add and edit behaviour: it drives the page title, whether Done and
		/// Delete are offered, and whether StartSave writes anything.
		/// </summary>
		private bool isNewItemMode;

		/// <summary>
		/// Plain field with no change notification, so Init sets it before Entry and before any
		/// binding reads PageTitle or ServingSectionTitle.
		/// </summary>
		public bool IsMealEntry;
		private ImageSource image;
		private bool hasEntryPhotos;
		private PhotoStripModel entryPhotos;
		private PhotoStripModel nutritionPhotos;
		private bool isRecipe;

		private ObservableList<IngredientModel> ingredients;
		private string instructions;
		private ObservableList<ServingSizeModel> servingSizesList;
		private ServingSizeModel selectedServingSize;
		private bool isMoreOptions;
		private bool is100GramModeSelected;
		private ObservableList<NutritionRowModel> foodItemNutritionsList;
		private Entry entry;
		/// <summary>
		/// Debounce flag for StartSave; it is true while a delayed save is pending, so further
		/// edits in that window do not start another save.
		/// </summary>
		private bool saving;

		/// <summary>
		/// Four titles from two flags: ingredient versus meal entry, each in a new or edit form.
		/// </summary>
		public string PageTitle {
			get {
				if (!IsMealEntry) {
					return IsNewItemMode ? AppResources.NewIngredient : AppResources.EditIngredient;
				} else {
					return IsNewItemMode ? AppResources.NewEntryItem : AppResources.EditEntryItem;
				}
			}
		}

		public bool IsNewItemMode { get => isNewItemMode; set {
				if (isNewItemMode == value) return;

				isNewItemMode = value;

				RaisePropertyChanged(nameof(PageTitle));
				RaisePropertyChanged(nameof(ShowDoneCommand));
				RaisePropertyChanged(nameof(CanDelete));
				RaisePropertyChanged(nameof(IsNewItemMode));
			} }

		/// <summary>
		/// The name lives on the entry itself. A save starts only when the text really changes, but
		/// the photo-related properties and commands are re-announced on every set because they are
		/// keyed by the item name.
		/// </summary>
		public string ItemName { get => Entry.Text; set {
				if (Entry.Text != value) {
					Entry.Text = value;
					StartSave();
				}
				
				RaisePropertyChanged(nameof(HasNutritionImage));
				RaisePropertyChanged(nameof(ShowTakeNutritionPhotoButton));
				RaisePropertyChanged(nameof(TapPictureCommand));
				RaisePropertyChanged(nameof(TakePictureCommand));
				RaisePropertyChanged(nameof(TakeNutritionPhotoCommand));
				RaisePropertyChanged(nameof(ItemName));
			} }

		public bool ShowImage => true;
		/// <summary>
		/// Both this and HasImage ask the picture service about the entry's large picture, so they
		/// always agree.
		/// </summary>
		public bool HasLargeEntryImage => PictureService.HasLargeEntryPicture(this.Entry);
		public ImageSource Image { get => image; set {
				if (Equals(image, value)) return;

				image = value;

				RaisePropertyChanged(nameof(Image));
			} }
		public Aspect ImageAspect => this.HasLargeEntryImage ? Aspect.AspectFill : Aspect.AspectFit;

		public bool HasImage => PictureService.HasLargeEntryPicture(this.Entry);
		public bool HasNutritionImage => PictureService.HasLargePhoto(PhotoClass.Nutrition, this.ItemName);

		public bool ShowFab => !this.HasImage && PictureService.CanTakePicture;
		/// <summary>
		/// On Android this is always false, so there only ShowFab can offer taking a picture.
		/// </summary>
		public bool ShowTakePictureButton => !this.HasImage && PictureService.CanTakePicture && Device.RuntimePlatform != Device.Android;
		public bool ShowTakeNutritionPhotoButton => !this.HasNutritionImage && PictureService.CanTakePicture;

		/// <summary>
		/// Each get builds a new command instance, which is why setters raise change events for
		/// command properties: the binding fetches a fresh command.
		/// </summary>
		public ICommand TapPictureCommand {
			get { return new SafeCommand(() => ExecuteTapPictureCommand()); }
		}

		public ICommand TakePictureCommand {
			get { return new SafeCommand(() => {
				Session.RecordEvent("FoodItem.TakePicture", this.ItemName);
				// The callback stores the captured file name as the entry picture and rebuilds the
				// photo strips.
				PictureService.TakePhoto(this.ItemName, PhotoClass.Entry, RequestPermissionsFromSetting, (name) => SetPicture(name, true));
			}); }
		}

		public ICommand TakeNutritionPhotoCommand {
			get { return new SafeCommand(() => {
				Session.RecordEvent("FoodItem.TakeNutritionPhoto", this.ItemName);
				PictureService.TakePhoto(this.ItemName, PhotoClass.Nutrition, RequestPermissionsFromSetting, OnNutritionPhotoAction);
			}); }
		}

		public bool HasEntryPhotos { get => hasEntryPhotos; set {
				if (hasEntryPhotos == value) return;
				hasEntryPhotos = value;
				RaisePropertyChanged(nameof(HasEntryPhotos));
			} }


		public PhotoStripModel EntryPhotos {
			get => entryPhotos; set {
				if (Equals(entryPhotos, value)) return;

				entryPhotos = value;

				RaisePropertyChanged(nameof(EntryPhotos));
			}
		}

		public PhotoStripModel NutritionPhotos {
			get => nutritionPhotos; set {
				if (Equals(nutritionPhotos, value)) return;

				nutritionPhotos = value;

				RaisePropertyChanged(nameof(NutritionPhotos));
			}
		}

		/// <summary>
		/// Raising the serving size and nutrition commands here makes bound views fetch fresh
		/// command instances once the recipe state changes.
		/// </summary>
		public bool IsRecipe { get => isRecipe; set {
				if (isRecipe == value) return;

				isRecipe = value;

				RaisePropertyChanged(nameof(HasInstructions));
				RaisePropertyChanged(nameof(SelectServingSizeCommand));
				RaisePropertyChanged(nameof(ShowMoreServingSizesCommand));
				RaisePropertyChanged(nameof(SelectNutritionViewCommand));
				RaisePropertyChanged(nameof(IsRecipe));
			} }

		/// <summary>
		/// Instructions are only shown for recipes and only when they have text.
		/// </summary>
		public bool HasInstructions => IsRecipe && !string.IsNullOrEmpty(Instructions);

		public ObservableList<IngredientModel> Ingredients {
			get => ingredients; set {
				if (Equals(ingredients, value)) return;

				ingredients = value;

				RaisePropertyChanged(nameof(SelectServingSizeCommand));
				RaisePropertyChanged(nameof(ShowMoreServingSizesCommand));
				RaisePropertyChanged(nameof(SelectNutritionViewCommand));
				RaisePropertyChanged(nameof(Ingredients));
			}
		}

		public string Instructions { get => instructions; set {
				if (string.Equals(instructions, value, StringComparison.Ordinal))
					return;

				instructions = value;

				RaisePropertyChanged(nameof(HasInstructions));
				RaisePropertyChanged(nameof(Instructions));
			} }

		public ICommand EditRecipeCommand {
			get {
				// Opens the recipe editor with the entry's item as a Recipe; on return,
				// ReverseInit receives non-photo data and rebinds sizes, recipe and nutrition.
				return this.SafePushPageModelCommand<RecipePageModel>(() => {
					Session.RecordEvent("FoodItem.EditRecipe");
					return Entry.Item as Recipe;
				}, false, true);
			}
		}

		public string ServingSectionTitle => IsMealEntry ? AppResources.Serving : AppResources.Amount;

		public ObservableList<ServingSizeModel> ServingSizesList { get => servingSizesList; set {
				if (Equals(servingSizesList, value)) return;

				servingSizesList = value;
				
				RaisePropertyChanged(nameof(SelectServingSizeCommand));
				RaisePropertyChanged(nameof(ShowMoreServingSizesCommand));
				RaisePropertyChanged(nameof(SelectNutritionViewCommand));
				RaisePropertyChanged(nameof(ServingSizesList));
			} }

		public ServingSizeModel SelectedServingSize { get => selectedServingSize; set {
				if (Equals(selectedServingSize, value)) return;

				selectedServingSize = value;

				RaisePropertyChanged(nameof(SelectedServingSize));
			} }

		/// <summary>
		/// With more than four sizes the action reads as more options and expands the list;
		/// otherwise it adds a new serving size.
		/// </summary>
		public string ServingSizeOptionsText => IsMoreOptions ? AppResources.MoreOptions2 : AppResources.AddServingSize;

		public bool IsMoreOptions { get => isMoreOptions; set {
				if (isMoreOptions == value) return;

				isMoreOptions = value;

				RaisePropertyChanged(nameof(ServingSizeOptionsText));
				RaisePropertyChanged(nameof(ShowMoreServingSizesCommand));
				RaisePropertyChanged(nameof(IsMoreOptions));
			} }

		public ICommand SelectServingSizeCommand {
			get {
				return new SafeCommand<ServingSizeModel>(ExecuteUpdateEntryAmountCommand);
			}
		}

		public ICommand RemoveServingSizeCommand {
			get {
				return new SafeCommand<ServingSizeModel>(ExecuteRemoveServingSizeCommand);
			}
		}

		/// <summary>
		/// One button, two actions, chosen by IsMoreOptions at the time of the tap.
		/// </summary>
		public ICommand ShowMoreServingSizesCommand {
			get {
				return new SafeCommand(() => {
					if (IsMoreOptions) {
						ExecuteShowMoreOptionsCommand();
					} else {
						ExecuteAddServingSizeCommand();
					}
				});
			}
		}

		/// <summary>
		/// True shows nutrition per 100 grams; false shows it for the selected serving's grams.
		/// </summary>
		public bool Is100GramModeSelected {
			get => is100GramModeSelected;
			set {
				if (is100GramModeSelected == value) return;

				is100GramModeSelected = value;

				RaisePropertyChanged(nameof(SelectServingSizeCommand));
				RaisePropertyChanged(nameof(ShowMoreServingSizesCommand));
				RaisePropertyChanged(nameof(IsSizeModeSelected));
				RaisePropertyChanged(nameof(SelectNutritionViewCommand));
				RaisePropertyChanged(nameof(Is100GramModeSelected));
			}
		}

		public bool IsSizeModeSelected => !Is100GramModeSelected;

		public ObservableList<NutritionRowModel> FoodItemNutritionsList {
			get => foodItemNutritionsList;
			set {
				if (Equals(foodItemNutritionsList, value)) return;

				foodItemNutritionsList = value;
				
				RaisePropertyChanged(nameof(SelectServingSizeCommand));
				RaisePropertyChanged(nameof(ShowMoreServingSizesCommand));
				RaisePropertyChanged(nameof(IsNutritionSectionVisible));
				RaisePropertyChanged(nameof(SelectNutritionViewCommand));
				RaisePropertyChanged(nameof(FoodItemNutritionsList));
			}
		}

		public bool IsNutritionSectionVisible => FoodItemNutritionsList.HasAny();

		public ICommand SelectNutritionViewCommand {
			get {
				return new SafeCommand<string>(ExecuteSelectNutritionViewCommand);
			}
		}

		public bool ShowDoneCommand => IsNewItemMode;

		public ICommand CancelCommand {
			get {
				return new SafeCommand(ExecuteCancelCommand);
			}
		}

		public ICommand DoneCommand {
			get {
				return new SafeCommand(() => ExecuteDoneCommand());
			}
		}

		public bool CanDelete => !IsNewItemMode;

		public ICommand DeleteCommand {
			get {
				return new SafeCommand(ExecuteDeleteCommand);
			}
		}

		/// <summary>
		/// Almost every displayed property reads through Entry, so replacing it re-announces all of
		/// them.
		/// </summary>
		public Entry Entry { get => entry; set {
				if (Equals(entry, value)) return;

				entry = value;

				RaisePropertyChanged(nameof(ItemName));
				RaisePropertyChanged(nameof(HasNutritionImage));
				RaisePropertyChanged(nameof(ShowTakeNutritionPhotoButton));
				RaisePropertyChanged(nameof(TapPictureCommand));
				RaisePropertyChanged(nameof(TakePictureCommand));
				RaisePropertyChanged(nameof(TakeNutritionPhotoCommand));
				RaisePropertyChanged(nameof(HasLargeEntryImage));
				RaisePropertyChanged(nameof(ImageAspect));
				RaisePropertyChanged(nameof(HasImage));
				RaisePropertyChanged(nameof(ShowFab));
				RaisePropertyChanged(nameof(ShowTakePictureButton));
				RaisePropertyChanged(nameof(EditRecipeCommand));
				RaisePropertyChanged(nameof(SelectServingSizeCommand));
				RaisePropertyChanged(nameof(ShowMoreServingSizesCommand));
				RaisePropertyChanged(nameof(SelectNutritionViewCommand));
				RaisePropertyChanged(nameof(CancelCommand));
				RaisePropertyChanged(nameof(Entry));
			} }

		/// <summary>
		/// Premium status decides which nutrition rows are locked, so the rows are rebuilt whenever
		/// it changes.
		/// </summary>
		protected override void OnPremiumChanged(bool IsPremium)
		{
			base.OnPremiumChanged(IsPremium);
			InitFoodItemNutritionsModels();
		}

		/// <summary>
		/// Order matters here: Entry must be set before binding serving sizes, IsRecipe must be
		/// true before BindRecipe because the ingredient scale is 0 for non-recipes, and the 100
		/// gram flag must be reset before nutrition rows read the display grams.
		/// </summary>
		public override void Init(object initData)
		{
			Session.RecordTrace("FoodItem.Init");

			var model = (TransportEntryModel)initData;

			IsNewItemMode = model.IsNewEntry;
			IsMealEntry = model.IsMealEntry;
			Entry = model.Entry;

			BindServingSizesCollection(true);

			if (Entry.Item is Recipe) {
				IsRecipe = true;
				BindRecipe();
			}

			Is100GramModeSelected = false;
			InitFoodItemNutritionsModels();

			// Not awaited; the photo binding runs on its own after a short delay.
			BindPhotos();

			Session.RecordTrace("FoodItem.Init D");
		}


		/// <summary>
		/// A photo page result updates or clears the entry picture. Any other non-null result comes
		/// back from a child editor and causes a full rebind. In every case a save is then
		/// attempted, which StartSave skips for new items and non-meal items.
		/// </summary>
		public override void ReverseInit(object returnedData)
		{
			base.ReverseInit(returnedData);

			Session.RecordTrace("FoodItem.ReverseInit");

			if (returnedData is PhotoPageMessage) {
				var message = (PhotoPageMessage)returnedData;
				if (message.IsDeleteRequest) {
					// In case that this item is a new item then the picture is saved to temp file 
					// and has to be deleted otherwise "Done" command saves it
					PictureService.DeletePhoto(message.Filename);
				}

				// Nutrition photos need no handling here beyond the file deletion above.
				if (message.PhotoClass == PhotoClass.Entry) {
					if (message.IsDeleteRequest) {
						SetPicture(null, true);
					} else {
						SetPicture(message.Filename, true);
					}
				}
				
			} else if (returnedData != null) {
				BindServingSizesCollection(true);
				BindRecipe();
				InitFoodItemNutritionsModels();
			}

			this.StartSave();
		}

		protected override void ViewIsAppearing(object sender, EventArgs e)
		{
			base.ViewIsAppearing(sender, e);
		}

		/// <summary>
		/// Rebind is false when the caller has already updated the photo strip selection itself, as
		/// in ExecutePhotoTappedCommand.
		/// </summary>
		private void SetPicture(string name, bool Rebind)
		{
			this.Entry.Picture = name;
			this.RaisePropertyChanged(nameof(this.Image));
			this.RaisePropertyChanged(nameof(this.HasImage));
			this.RaisePropertyChanged(nameof(this.ShowFab));
			this.RaisePropertyChanged(nameof(this.ShowTakePictureButton));
			if (Rebind) {
				this.BindPhotos();
			}
		}

		private void OnNutritionPhotoAction(string name)
		{
			this.RaisePropertyChanged(nameof(this.HasNutritionImage));
			this.RaisePropertyChanged(nameof(this.ShowTakeNutritionPhotoButton));
			this.BindPhotos();
		}

		private void ExecuteTapPictureCommand()
		{
			Session.RecordEvent("FoodItem.TapPicture");
			if (HasImage) {
				this.SafePushPageModel<PhotoPageModel>(new PhotoPageMessage(Entry.Picture, ItemName, PhotoClass.Entry), false, true);
				return;
			}

			TakePictureCommand.Execute(null);
		}

		/// <summary>
		/// Tapping the already selected photo opens it full size; tapping another one makes it the
		/// entry picture and only moves the selection marks, so the strip is not rebuilt.
		/// </summary>
		private void ExecutePhotoTappedCommand(PhotoButtonModel photoButton)
		{
			if (photoButton.IsSelected) {
				this.SafePushPageModel<PhotoPageModel>(new PhotoPageMessage(Entry.Picture, ItemName, PhotoClass.Entry), false, true);
				return;
			}

			foreach (var b in EntryPhotos.Photos) {
				b.IsSelected = b == photoButton;
			}

			SetPicture(photoButton.Filename, false);
		}

		/// <summary>
		/// Hands itself to the picture service as the callback argument, so the service can run it
		/// again to reassign Image.
		/// </summary>
		private void SetImage() {
			Session.RecordTrace("FoodItem.SetImage");
			this.Image = PictureService.GetEntryPicture(Entry, () => SetImage());
		}


		/// <summary>
		/// Creates the two photo strips once, on the first call, and on every call replaces their
		/// Photos lists with fresh enumerations. The entry strip marks the photo matching
		/// Entry.Picture as selected, and HasEntryPhotos follows the entry strip's count.
		/// </summary>
		private async Task BindPhotos()
		{
			await Task.Delay(200);
			SetImage();

			if (EntryPhotos == null) {
				EntryPhotos = new PhotoStripModel(this.ItemName, new ObservableList<PhotoButtonModel>(), new SafeCommand<PhotoButtonModel>(ExecutePhotoTappedCommand));
				// Tapping a nutrition photo pushes the photo page for that file under the
				// nutrition photo class.
				NutritionPhotos = new PhotoStripModel(AppResources.Nutrition, new ObservableList<PhotoButtonModel>(), this.SafePushPageModelCommand<PhotoButtonModel, PhotoPageModel>((photo) => {
					return new PhotoPageMessage(photo.Filename, this.ItemName, PhotoClass.Nutrition);
				}, false, true));
			}

			var entryPhotos = new ObservableList<PhotoButtonModel>();
			foreach (var f in PictureService.EnumerateEntryPhotos(Entry, PhotoClass.Entry)) {
				entryPhotos.Add(new PhotoButtonModel(f, this.Entry.Picture == f));
			}
			EntryPhotos.Photos = entryPhotos;

			var nutritionPhotos = new ObservableList<PhotoButtonModel>();
			foreach (var f in PictureService.EnumerateEntryPhotos(Entry, PhotoClass.Nutrition)) {
				nutritionPhotos.Add(new PhotoButtonModel(f, false));
			}
			NutritionPhotos.Photos = nutritionPhotos;

			HasEntryPhotos = entryPhotos.Count > 0;
		}


		/// <summary>
		/// Ingredient rows get the current scale, so GetIngredientScale must see IsRecipe already
		/// set or every row starts at 0.
		/// </summary>
		private void BindRecipe()
		{
			var scale = GetIngredientScale();
			var recipe = (Recipe)Entry.Item;
			Ingredients = new ObservableList<IngredientModel>(recipe.Ingredients.Select(i => new IngredientModel(i, scale)));
			Instructions = recipe.Instructions;
		}

		/// <summary>
		/// Builds one row per known serving amount with the best match for the entry's total amount
		/// at the front. Only that row carries a multiplier, the ratio of the total amount to the
		/// best match, and is marked selected; every other row starts at 1. canBeShort allows
		/// collapsing to four rows, e.g. six amounts give four visible rows and IsMoreOptions true,
		/// and ShowMore then rebinds with false to show all six.
		/// </summary>
		private void BindServingSizesCollection(bool canBeShort)
		{
			var isUsingMetric = UserSettings.PortionSizeUnit == PortionSizeUnit.Gram;

			var selectedAmount = Entry.TotalAmount;
			var service = Entry.Item.ServingSizes;
			var best = service.BestMatch(selectedAmount);
			ServingSize defaultServingSize = null;

			// The best match is removed and reinserted at index 0, so it appears once and first.
			var list = service.Amounts.ToList();
			list.Remove(best);
			list.Insert(0, best);

			var sizes = new List<ServingSizeModel>();
			foreach (var amount in list) {
				if (amount == best) {
					var multi = selectedAmount / best.Amount;
					sizes.Add(new ServingSizeModel(service, amount, multi, true, amount == defaultServingSize, isUsingMetric, this.ExecuteUpdateEntryAmountCommand));
				} else {
					sizes.Add(new ServingSizeModel(service, amount, 1, false, amount == defaultServingSize, isUsingMetric, this.ExecuteUpdateEntryAmountCommand));
				}
			}

			if (canBeShort) {
				IsMoreOptions = sizes.Count > defaultCountOfVisibleServingSizes;
			} else {
				IsMoreOptions = false;
			}

			// A lone serving size is shown without its multiplier.
			if (sizes.Count == 1) {
				sizes[0].IsMulti = false;
			}
			
			ServingSizesList = new ObservableList<ServingSizeModel>(IsMoreOptions ? sizes.Take(defaultCountOfVisibleServingSizes) : sizes);

			SelectedServingSize = GetSelectedServingSize();
		}

		/// <summary>
		/// A single row counts as selected whether or not it is flagged; otherwise the first
		/// flagged row wins, and the result is null when none is flagged.
		/// </summary>
		ServingSizeModel GetSelectedServingSize()
		{
			return ServingSizesList.Count == 1
				    ? ServingSizesList[0]
				    : ServingSizesList.FirstOrDefault(m => m.IsSelected);
		}

		private void ExecuteShowMoreOptionsCommand()
		{
			Session.RecordEvent("FoodItem.ShowMoreOptions");
			BindServingSizesCollection(false);
		}

		private void ExecuteAddServingSizeCommand()
		{
			Session.RecordEvent("FoodItem.AddServingSize");
			AddNewDefaultServingSize();
		}

		private bool CanSaveNewFoodItem()
		{
			return !string.IsNullOrEmpty(ItemName);
		}

		/// <summary>
		/// Applies the tapped row's amount and scale to the entry, then brings the row selection,
		/// nutrition grams and ingredient scale in line and schedules a save.
		/// </summary>
		private void ExecuteUpdateEntryAmountCommand(ServingSizeModel model)
		{
			Session.RecordEvent("FoodItem.UpdateEntryAmount");

			var amountChanged = Entry.SetAmountAndScale(model.Amount, model.TotalScale);

			// Read before the IsSelected flags are changed below, so in the else branch this holds
			// the previous selection.
			var selectedModel = GetSelectedServingSize();
			if (selectedModel == model) {
				// Re-tapping the selected row after changing its multiplier can change the amounts
				// the other rows show, so they refresh.
				if (amountChanged) {
					foreach (var m in ServingSizesList) {
						if (m != model) {
							m.Refresh();
						}
					}
				}
			} else {
				foreach (var m in ServingSizesList) {
					m.IsSelected = m == model;
				}
				SelectedServingSize = model;
			}

			RefreshNutritionDisplayGrams();

			RefreshIngredientScale();

			StartSave();
		}

		private void ExecuteSelectNutritionViewCommand(string value)
		{
			Session.RecordEvent("FoodItem.SelectNutritionView");
			var newValue = bool.Parse(value);
			if (newValue == Is100GramModeSelected)
				return;

			Is100GramModeSelected = newValue;

			RefreshIngredientScale();

			RefreshNutritionDisplayGrams();
		}

		/// <summary>
		/// Falls back to the entry's total weight when no serving row is selected, which can itself
		/// be null.
		/// </summary>
		private float? SelectedGram()
		{
			var model = GetSelectedServingSize();
			return model == null
				    ? Entry.TotalWeight
				    : new float?(model.TotalGram);
		}

		/// <summary>
		/// Ratio of the selected grams to the recipe's own weight, e.g. 250 g selected of a 500 g
		/// recipe gives 0.5. A missing or non-positive weight on either side gives 0; a null
		/// selected gram count fails the comparison and gives 0 too.
		/// </summary>
		private float GetIngredientScale()
		{
			if (!IsRecipe)
				return 0;

			if (!(Entry.Item is Recipe recipe))
				return 0;

			var multiplier = 0f;
			var totalGrams = SelectedGram();
			var recipeWeight = recipe.Gram;
			if (totalGrams > 0 && recipeWeight.HasValue && recipeWeight.Value > 0)
			{
				multiplier = totalGrams.Value / recipeWeight.Value;
			}
			return multiplier;
		}

		private void RefreshIngredientScale()
		{
			if (!IsRecipe)
				return;
			
			var multiplier = GetIngredientScale();
			foreach (var ingredient in Ingredients) {
				ingredient.Scale = multiplier;
			}
		}

		/// <summary>
		/// The 100 gram view fixes every row at 100; otherwise all rows use the selected serving's
		/// grams, possibly null.
		/// </summary>
		private void RefreshNutritionDisplayGrams()
		{
			var selectedGram = Is100GramModeSelected ? 100 : this.SelectedGram();
			// Iterates a snapshot array of the rows instead of the live list.
			foreach (var row in FoodItemNutritionsList.ToArray()) {
				row.DisplayGrams = selectedGram;
			}
		}

		/// <summary>
		/// The count check uses the visible rows, so a lone visible size cannot be removed. After a
		/// confirmed removal the entry resets to the first remaining amount at scale 1, and the
		/// list is rebound keeping its collapsed state.
		/// </summary>
		private async void ExecuteRemoveServingSizeCommand(ServingSizeModel model)
		{
			Session.RecordEvent("FoodItem.RemoveServingSize");
			if (ServingSizesList.Count == 1) return;

			if (await DisplayAlert(string.Format(AppResources.Alert_RemoveItem, model.AmountText), AppResources.Alert_ItemWillBeRemoved, AppResources.Ok, AppResources.Cancel)) {
				Entry.Item.ServingSizes.Delete(model.ServingSize);
				var defaultAmount = Entry.Item.ServingSizes.FirstAmount;
				Entry.SetAmountAndScale(defaultAmount, 1);
				BindServingSizesCollection(IsMoreOptions);
			}
		}

		/// <summary>
		/// Turns the entry's current total amount into a new serving size, selects it at scale 1
		/// and shows the full list.
		/// </summary>
		private void AddNewDefaultServingSize()
		{
			var amount = Entry.TotalAmount;
			Entry.Item.ServingSizes.Add(amount);
			Entry.SetAmountAndScale(amount, 1);
			BindServingSizesCollection(false);
		}

		/// <summary>
		/// Rebuilds all rows from the user's selected nutrition properties. Non-premium users see
		/// lockable properties locked; premium users see them pending while the food database is
		/// not yet full. Every row gets the same display grams as RefreshNutritionDisplayGrams
		/// would set.
		/// </summary>
		private void InitFoodItemNutritionsModels()
		{
			var isLockingNutritions = !AppStats.IsPremium;
			var isLockingNutritionsPending = !isLockingNutritions && !FoodDatabase.Instance.IsFullDB;
			FoodItemNutritionsList = new ObservableList<NutritionRowModel>();

			var selectedGram = Is100GramModeSelected ? 100 : this.SelectedGram();
			foreach (var point in UserSettings.SelectedProperties) {
				var value = Entry.Item.Nutrition.GetValue(point);
				var isLocked = isLockingNutritions && UserSettingsUtils.IsLockingNutrition(point);
				var isPending = isLockingNutritionsPending && UserSettingsUtils.IsLockingNutrition(point);

				FoodItemNutritionsList.Add(new NutritionRowModel(point, value, selectedGram,
				                                      UpdateItemNutrition,
				                                      isLocked, isPending, OnLockedItemTapped));
			}
		}

		/// <summary>
		/// Edits are stored per 100 grams on the item, so they are independent of the displayed
		/// serving.
		/// </summary>
		void UpdateItemNutrition(NutritionRowModel row)
		{
			Entry.Item.Nutrition.SetValue(row.Property, row.Per100Gram);
			StartSave();
		}

		/// <summary>
		/// Locked rows lead to the payment popup; pending rows start the database download and
		/// rebuild the rows when it is done.
		/// </summary>
		private void OnLockedItemTapped(NutritionRowModel NutritionRowModel)
		{
			Session.RecordEvent($"FoodItem.{nameof(OnLockedItemTapped)}", NutritionRowModel.Property.TwoLetter, new Dictionary<string, string>() { { "Nutrition", NutritionRowModel.Property.TwoLetter } });
			if (NutritionRowModel.IsLocked) {
				PaymentPopup.ShowPaymentPopup(this, "LockedEntryNutrition");
			} else if (NutritionRowModel.IsPending) {
				Session.RecordMilestoneEvent("LockedEntryNutritionTapped", "", "");
				LongActionCoordinator.DownloadDB(this, false, InitFoodItemNutritionsModels);
			}
		}

		/// <summary>
		/// Leaving an existing item saves it as Done would; leaving a new item drops its temporary
		/// picture and saves nothing.
		/// </summary>
		public void OnBackButtonPressed()
		{
			Session.RecordEvent($"FoodItem.{nameof(OnBackButtonPressed)}");

			if (!IsNewItemMode) {
				ExecuteDoneCommand();
			} else {
				PictureService.CancelTempPicture(Entry);
			}
		}

		private void ExecuteCancelCommand()
		{
			Session.RecordEvent("FoodItem.Cancel");

			// In case that this item is a new item then the picture is saved to temp file 
			// and has to be deleted otherwise "Done" command saves it
			PictureService.CancelTempPicture(Entry);
			SafePopPageModel(false, true, true);
		}

		/// <summary>
		/// Nothing happens for an empty name. The temporary picture is kept and a recipe gets its
		/// weight recalculated and stored before the entry itself. New meal entries are added and
		/// the app returns to the root page. New ingredients are handed back to the previous page
		/// through the pop. Existing meal entries are updated in storage.
		/// </summary>
		private async Task ExecuteDoneCommand()
		{
			if (!CanSaveNewFoodItem()) return;

			PictureService.SaveTempPicture(Entry);

			var mealRepository = IOCContainer.Resolve<IMealRepository>();
			if (IsRecipe) {
				Session.RecordEvent("FoodItem.Done", null, new Dictionary<string, string>() { { "Type", "Recipe" } });
				Entry.CalculateWeight();
				await mealRepository.UpsertRecipe(this.Entry.Item as Recipe);
			}

			Entry.Text = this.ItemName;

			if (IsNewItemMode) {
				if (IsMealEntry) {
					Session.RecordEvent("FoodItem.Done", null, new Dictionary<string, string>() { { "Mode", "New" }, { "Type", "Meal" } });
					await mealRepository.AddEntry(Entry);
					SafePopToRoot(true);
				} else {
					SafePopPageModel(Entry, true, true);
				}
				// Sent for both new kinds, after navigation has been requested.
				PeriodMessage.SendContentsChanged(Entry.Date, Entry.Period, "Entry_AddNew");
			} else {
				if (IsMealEntry) {
					Session.RecordEvent("FoodItem.Done", null, new Dictionary<string, string>() { { "Mode", "Update" }, { "Type", "Meal" } });
					Storage.UpdateEntry(Entry);
					SafePopToRoot(true);
				} else {
					SafePopPageModel(true, true, true);
				}
			}
		}

		private void RemoveParentPageModelFromNavigation()
		{
			var parentsParent = PreviousPageModel.PreviousPageModel;
			PreviousPageModel.RaisePageWasPopped();
			PreviousPageModel.CurrentPage.Navigation.RemovePage(PreviousPageModel.CurrentPage);
			PreviousPageModel = parentsParent;
		}

		/// <summary>
		/// Only runs after confirmation; the change notice reads Entry after deletion, so the date
		/// and period still come from this object.
		/// </summary>
		private async void ExecuteDeleteCommand()
		{
			Session.RecordEvent("FoodItem.Delete");
			if (await DisplayAlert(AppResources.Alert_AreYouSure, AppResources.Alert_ItemWillBeRemoved, AppResources.Ok, AppResources.Cancel)) {
				Storage.DeleteEntry(Entry);
				SafePopPageModel(null, true, true);
				PeriodMessage.SendContentsChanged(Entry.Date, Entry.Period, "Entry_Deleted");
			}
		}

		/// <summary>
		/// Only existing meal entries are saved here. Each call asks for a recalculation at once,
		/// but storage is written once per two-second window. Later edits within that window are
		/// not lost because the write reads the current Entry at the end of the delay.
		/// </summary>
		private async void StartSave()
		{
			if (IsNewItemMode) return;
			if (!IsMealEntry) return;

			PeriodMessage.SendRecalcRequested(Entry.Date, Entry.Period);

			//The debounce will help us save the model less frequently
			if (saving) return;
			saving = true;
			try {
				await Task.Delay(2000);
				Session.RecordTrace("FoodItem.StartSave");
				Storage.UpdateEntry(Entry);
			} finally {
				saving = false;
			}
		}
	}
}
