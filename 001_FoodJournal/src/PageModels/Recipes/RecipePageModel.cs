/*
 * Edits a Recipe for adding or changing a recipe, exposing its fields for binding and keeping an
 * editable ingredient list from which the total weight and nutrition are recomputed. Init chooses
 * new or edit mode from its init data and builds the ingredient and nutrition row lists.
 * ViewIsAppearing then fills three photo strips after a short delay. Edits to an existing recipe
 * go through StartSave, which announces the change and upserts after a delay. A new recipe is
 * stored only by the done command. ReverseInit handles what pushed pages return: a photo message,
 * a new ingredient entry or a bool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FoodJournal.BL.Pictures;
using FoodJournal.BL.Utils;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.Messages;
using FoodJournal.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Photos;
using FoodJournal.PageModels.Today;
using FoodJournal.Resources;
using Xamarin.Forms;

namespace FoodJournal.PageModels.Recipes
{
	/// <summary>
	/// Many setters notify dependent properties, including command properties whose getters build a
	/// new command on every read, so bindings pick up fresh command instances.
	/// </summary>
	public class RecipePageModel : PageModels.Base.BasePageModel
	{
		/// <summary>
		/// True while creating a recipe. In this mode StartSave does nothing, and the recipe is
		/// stored only by ExecuteDoneCommand.
		/// </summary>
		private bool isNewRecipeMode;
		/// <summary>
		/// Serving size chosen once by UpdateYield through BestMatch and reused on later calls.
		/// Init clears it.
		/// </summary>
		private Framework.Models.ServingSize servingsize;
		/// <summary>
		/// Raw yield text that did not parse and format back to exactly the typed string. It is
		/// null whenever Recipe.Yield reflects the field.
		/// </summary>
		private string yield;
		private bool hasRecipePhotos;
		private PhotoStripModel recipePhotos;
		private PhotoStripModel nutritionPhotos;
		private PhotoStripModel instructionsPhotos;
		private ObservableList<IngredientModel> ingredients;
		private bool hasIngredients;
		private bool is100GramModeSelected;
		private ObservableList<NutritionRowModel> foodItemNutritionsList;
		private Recipe recipe;
		/// <summary>
		/// Set while StartSave's delayed upsert is pending, so further edits don't start a second
		/// save.
		/// </summary>
		private bool saving;

		public string PageTitle
		{
			get
			{
				return IsNewRecipeMode ? AppResources.AddRecipe : AppResources.EditRecipe;
			}
		}

		public bool IsNewRecipeMode
		{
			get
			{
				return isNewRecipeMode;
			}
			set
			{
				// PageTitle, ShowDoneCommand, DoneCommand and CanDelete all depend on the mode, so
				// they are renotified below.
				if (isNewRecipeMode == value)
				{
					return;
				}

				isNewRecipeMode = value;

				RaisePropertyChanged(nameof(this.PageTitle));

				RaisePropertyChanged(nameof(this.ShowDoneCommand));
				RaisePropertyChanged(nameof(this.DoneCommand));

				RaisePropertyChanged(nameof(this.CanDelete));

				RaisePropertyChanged(nameof(IsNewRecipeMode));
			}
		}
		public string Name
		{
			get
			{
				return Recipe.Text;
			}
			set
			{
				if (string.Equals(Name, value, StringComparison.Ordinal))
				{
					return;
				}

				// Clearing the name of an existing recipe is treated as a delete request, which
				// still asks for confirmation. In that branch Recipe.Text is left unchanged.
				if (!IsNewRecipeMode && string.IsNullOrEmpty(value))
				{
					Session.RecordTrace("Recipe.Name.Delete", null);
					ExecuteDeleteCommand();
				}
				else
				{
					Recipe.Text = value;
					StartSave();
				}

				// Photo lookups use Name as their key, so every photo-dependent property and
				// command is renotified after a name change.
				RaisePropertyChanged(nameof(this.ShowImage));
				RaisePropertyChanged(nameof(HasImage));
				RaisePropertyChanged(nameof(this.ShowFab));
				RaisePropertyChanged(nameof(this.ShowTakePictureButton));
				RaisePropertyChanged(nameof(TapPictureCommand));
				RaisePropertyChanged(nameof(this.HasNutritionImage));
				RaisePropertyChanged(nameof(this.ShowTakeNutritionPhotoButton));
				RaisePropertyChanged(nameof(this.TakePictureCommand));
				RaisePropertyChanged(nameof(this.TakeNutritionPhotoCommand));
				RaisePropertyChanged(nameof(this.TakeInstructionsPhotoCommand));

				RaisePropertyChanged(nameof(Name));
			}
		}
		public string Yield
		{
			get
			{
				// Shows the user's raw text while it is pending, otherwise the formatted parsed
				// yield.
				return yield ?? Recipe.Yield.ToString();
			}
			set
			{
				if (string.Equals(yield, value, StringComparison.Ordinal))
				{
					return;
				}

				// Converted implicitly from the typed string.
				Framework.Models.Amount amount = value;

				// Accepted only if it is valid and formats back to the same text. Text that is
				// valid but formats differently is kept raw in yield, and Recipe.Yield stays
				// unchanged.
				if (amount.IsValid && amount.ToString() == value)
				{
					yield = null;
					Recipe.Yield = amount;
					this.RaisePropertyChanged(nameof(this.Yield));
				}
				else
				{
					yield = value;
					this.RaisePropertyChanged(nameof(this.Yield));
				}

				// Runs even when the raw text was kept, so WeightPerCaption is refreshed in both
				// branches.
				UpdateYield();
				StartSave();
			}
		}
		public float? Gram
		{
			get
			{
				return Recipe.Gram;
			}
			set
			{
				if (Gram == value)
				{
					return;
				}

				// Recalculate also sets this, so every ingredient change lands here and triggers a
				// save.
				Recipe.Gram = value;
				StartSave();

				RaisePropertyChanged(nameof(this.WeightPerCaption));
				RaisePropertyChanged(nameof(this.RemoveIngredientCommand));
				RaisePropertyChanged(nameof(this.SelectNutritionViewCommand));
				RaisePropertyChanged(nameof(Gram));
			}
		}
		public string WeightPerCaption
		{
			get
			{
				// Caption built from the parsed yield and the total weight in grams.
				return Recipe.Yield.PerCaption(Framework.Models.Amount.FromGram(Gram));
			}
		}

		public Framework.Enums.RecipeDifficulty Difficulty
		{
			get
			{
				return Recipe.Difficulty;
			}
			set
			{
				if (Difficulty == value)
				{
					return;
				}

				Recipe.Difficulty = value;
				StartSave();

				RaisePropertyChanged(nameof(Difficulty));
			}
		}
		public int TotalTimeMin
		{
			get
			{
				return Recipe.CookingTime;
			}
			set
			{
				if (TotalTimeMin == value)
				{
					return;
				}

				Recipe.CookingTime = value;
				StartSave();

				RaisePropertyChanged(nameof(TotalTimeMin));
			}
		}
		public bool IsItemPublic
		{
			get
			{
				return Recipe.IsPublic;
			}
			set
			{
				if (IsItemPublic == value)
				{
					return;
				}

				Recipe.IsPublic = value;
				StartSave();

				RaisePropertyChanged(nameof(IsItemPublic));
			}
		}

		/// <summary>
		/// Show in the edit UI.
		/// </summary>
		public bool ShowImage
		{
			get
			{
				// True if a large recipe photo exists or the camera can be used.
				return PictureService.HasLargePhoto(Framework.Enums.PhotoClass.Recipe, Name) || PictureService.CanTakePicture;
			}
		}

		public ImageSource Image
		{
			get
			{
				return PictureService.Picture(Recipe?.Picture, Framework.Enums.PhotoSize.Large);
			}
		}

		/// <summary>
		/// Display the picture area.
		/// </summary>
		public bool HasImage
		{
			get
			{
				return PictureService.HasLargePhoto(Framework.Enums.PhotoClass.Recipe, Name);
			}
		}
		public bool HasNutritionImage
		{
			get
			{
				return PictureService.HasLargePhoto(Framework.Enums.PhotoClass.Nutrition, Name);
			}
		}
		public bool ShowFab
		{
			get
			{
				return !HasImage && PictureService.CanTakePicture;
			}
		}

		public bool ShowTakePictureButton
		{
			get
			{
				// Same as ShowFab, but also false on Android.
				return !HasImage && PictureService.CanTakePicture && Device.RuntimePlatform != Device.Android;
			}
		}
		public bool ShowTakeNutritionPhotoButton
		{
			get
			{
				return !HasNutritionImage && PictureService.CanTakePicture;
			}
		}
		public bool ShowTakeInstructionsPhotoButton
		{
			get
			{
				return PictureService.CanTakePicture;
			}
		}

		public ICommand TapPictureCommand
		{
			get
			{
				return new SafeCommand(ExecuteTapPictureCommand);
			}
		}

		public ICommand TakePictureCommand
		{
			get
			{
				return new SafeCommand(() =>
				{
					Session.RecordEvent("Recipe.TakePicture", Name);
					// TakePhoto gets a permission callback and a completion callback. The new file
					// becomes the recipe's main picture, and the strips are rebound.
					PictureService.TakePhoto(Name, Framework.Enums.PhotoClass.Recipe, () => RequestPermissionsFromSetting(), (string name) =>
						{
							SetPicture(name, true);
						});
				});
			}
		}

		public ICommand TakeNutritionPhotoCommand
		{
			get
			{
				return new SafeCommand(() =>
				{
					Session.RecordEvent("Recipe.TakeNutritionPhoto", Name);
					PictureService.TakePhoto(Name, Framework.Enums.PhotoClass.Nutrition, () => RequestPermissionsFromSetting(), (string name) =>
						{
							// Nutrition photos leave Recipe.Picture alone. Only the strips are
							// reloaded.
							BindPhotos();
						});
				});
			}
		}

		public ICommand TakeInstructionsPhotoCommand
		{
			get
			{
				return new SafeCommand(() =>
				{
					Session.RecordEvent("Recipe.TakeInstructionsPhoto", Name);
					PictureService.TakePhoto(Name, Framework.Enums.PhotoClass.Instructions, () => RequestPermissionsFromSetting(), (string name) =>
						{
							BindPhotos();
						});
				});
			}
		}

		public bool HasRecipePhotos
		{
			get
			{
				return hasRecipePhotos;
			}
			set
			{
				if (hasRecipePhotos == value)
				{
					return;
				}

				hasRecipePhotos = value;

				RaisePropertyChanged(nameof(HasRecipePhotos));
			}
		}

		public PhotoStripModel RecipePhotos
		{
			get
			{
				return recipePhotos;
			}
			set
			{
				if (Equals(recipePhotos, value))
				{
					return;
				}

				recipePhotos = value;
				RaisePropertyChanged(nameof(RecipePhotos));
			}
		}

		public PhotoStripModel NutritionPhotos
		{
			get
			{
				return nutritionPhotos;
			}
			set
			{
				if (Equals(nutritionPhotos, value))
				{
					return;
				}

				nutritionPhotos = value;
				RaisePropertyChanged(nameof(NutritionPhotos));
			}
		}

		public PhotoStripModel InstructionsPhotos
		{
			get
			{
				return instructionsPhotos;
			}
			set
			{
				if (Equals(instructionsPhotos, value))
				{
					return;
				}

				instructionsPhotos = value;
				RaisePropertyChanged(nameof(InstructionsPhotos));
			}
		}

		public ObservableList<IngredientModel> Ingredients
		{
			get
			{
				return ingredients;
			}
			set
			{
				if (Equals(ingredients, value))
				{
					return;
				}
				ingredients = value;

				RaisePropertyChanged(nameof(AddIngredientCommand));
				RaisePropertyChanged(nameof(RemoveIngredientCommand));

				RaisePropertyChanged(nameof(Ingredients));
			}
		}

		public ICommand AddIngredientCommand
		{
			get
			{
				// The event is recorded whenever this getter is evaluated, not when the command
				// runs.
				Session.RecordEvent("Recipe.AddIngredient");

				// The search page receives a delegate returning the current ingredient entries. A
				// picked entry comes back through ReverseInit as an Entry.
				return this.SafePushPageModelCommand<PageModels.Today.SearchPageModel>(
					(() => Ingredients.Select(i => i.Entry).ToList()));
			}
		}

		public ICommand EditIngredientCommand
		{
			get
			{
				Session.RecordEvent("Recipe.EditIngredient");

				// Opens the food item page on a TransportEntryModel wrapping the tapped
				// ingredient's entry. A bool returned later makes ReverseInit refresh every
				// ingredient.
				return this.SafePushPageModelCommand<IngredientModel, FoodItemPageModel>(i => new TransportEntryModel(i.Entry, false, false));
			}
		}

		public ICommand RemoveIngredientCommand
		{
			get
			{
				return new SafeCommand<IngredientModel>((IngredientModel ingredient) =>
				{
					Session.RecordEvent("Recipe.RemoveIngredient");

					// Recalculate then updates the weight, nutrition, Recipe.Ingredients and
					// HasIngredients, and starts a save.
					this.Ingredients.Remove(ingredient);
					Recalculate();
				});
			}
		}

		public bool HasIngredients
		{
			get
			{
				return hasIngredients;
			}
			set
			{
				if (hasIngredients == value)
				{
					return;
				}
				hasIngredients = value;

				// The nutrition section, the validation message and CanDelete all depend on having
				// ingredients.
				RaisePropertyChanged(nameof(IsNutritionSectionVisible));
				RaisePropertyChanged(nameof(IngredientsInvalidMessage));
				RaisePropertyChanged(nameof(CanDelete));

				RaisePropertyChanged(nameof(HasIngredients));
			}
		}
		public bool IsNutritionSectionVisible
		{
			get
			{
				return HasIngredients && UserSettings.SelectedProperties.HasAny();
			}
		}
		public string IngredientsInvalidMessage
		{
			get
			{
				return HasIngredients ? null : AppResources.Validation_Ingredients;
			}
		}

		public string Instructions
		{
			get
			{
				return Recipe.Instructions;
			}
			set
			{
				if (string.Equals(Instructions, value, StringComparison.Ordinal))
				{
					return;
				}

				Recipe.Instructions = value;
				StartSave();

				RaisePropertyChanged(nameof(Instructions));
			}
		}

		public bool Is100GramModeSelected
		{
			get
			{
				return is100GramModeSelected;
			}
			set
			{
				if (this.is100GramModeSelected == value)
				{
					return;
				}

				this.is100GramModeSelected = value;

				RaisePropertyChanged(nameof(RemoveIngredientCommand));
				RaisePropertyChanged(nameof(IsSizeModeSelected));
				RaisePropertyChanged(nameof(SelectNutritionViewCommand));

				RaisePropertyChanged(nameof(Is100GramModeSelected));
			}
		}

		public bool IsSizeModeSelected
		{
			get
			{
				return !Is100GramModeSelected;
			}
		}

		public ObservableList<NutritionRowModel> FoodItemNutritionsList
		{
			get
			{
				return foodItemNutritionsList;
			}
			set
			{
				if (Equals(foodItemNutritionsList, value))
				{
					return;
				}

				foodItemNutritionsList = value;
				RaisePropertyChanged(nameof(RemoveIngredientCommand));
				RaisePropertyChanged(nameof(SelectNutritionViewCommand));
				RaisePropertyChanged(nameof(FoodItemNutritionsList));
			}
		}

		public ICommand SelectNutritionViewCommand
		{
			get
			{
				return new SafeCommand<string>(ExecuteSelectNutritionViewCommand);
			}
		}

		public bool ShowDoneCommand
		{
			get
			{
				return IsNewRecipeMode;
			}
		}

		public ICommand CancelCommand
		{
			get
			{
				return new SafeCommand(ExecuteCancelCommand);
			}
		}

		public ICommand DoneCommand
		{
			get
			{
				return new SafeCommand(ExecuteDoneCommand);
			}
		}

		public bool CanDelete
		{
			get
			{
				// Deleting requires an existing recipe that has at least one ingredient.
				return !IsNewRecipeMode && HasIngredients;
			}
		}

		public ICommand DeleteCommand
		{
			get
			{
				return new SafeCommand(() =>
				{
					Session.RecordEvent("Recipe.Delete");
					ExecuteDeleteCommand();
				});
			}
		}

		public Recipe Recipe
		{
			get
			{
				return recipe;
			}
			set
			{
				if (Equals(recipe, value))
				{
					return;
				}
				recipe = value;

				RaisePropertyChanged(nameof(Name));

				RaisePropertyChanged(nameof(this.ShowImage));
				RaisePropertyChanged(nameof(HasImage));
				RaisePropertyChanged(nameof(this.ShowFab));
				RaisePropertyChanged(nameof(this.ShowTakePictureButton));
				RaisePropertyChanged(nameof(TapPictureCommand));
				RaisePropertyChanged(nameof(this.HasNutritionImage));
				RaisePropertyChanged(nameof(this.ShowTakeNutritionPhotoButton));
				RaisePropertyChanged(nameof(this.TakePictureCommand));
				RaisePropertyChanged(nameof(this.TakeNutritionPhotoCommand));
				RaisePropertyChanged(nameof(this.TakeInstructionsPhotoCommand));

				RaisePropertyChanged(nameof(Yield));
				RaisePropertyChanged(nameof(Gram));
				RaisePropertyChanged(nameof(this.WeightPerCaption));
				RaisePropertyChanged(nameof(RemoveIngredientCommand));
				RaisePropertyChanged(nameof(SelectNutritionViewCommand));

				RaisePropertyChanged(nameof(Difficulty));
				RaisePropertyChanged(nameof(TotalTimeMin));
				RaisePropertyChanged(nameof(IsItemPublic));

				RaisePropertyChanged(nameof(Image));
				RaisePropertyChanged(nameof(Instructions));

				RaisePropertyChanged(nameof(DoneCommand));

				RaisePropertyChanged(nameof(Recipe));
			}
		}

		private ValidatingPageModel pageValidation = new ValidatingPageModel();
		public ValidatingPageModel PageValidation
		{
			get
			{
				return pageValidation;
			}
			set
			{
				if (Equals(pageValidation, value))
				{
					return;
				}
				pageValidation = value;

				RaisePropertyChanged(nameof(PageValidation));
			}
		}

		public override void Init(object initData)
		{
			// Init accepts null for a new recipe, a Recipe to edit, or a Tuple<Recipe, bool> whose
			// bool sets the mode explicitly.
			if ((initData == null) || (initData is Recipe))
			{
				Recipe = (Recipe)initData;
				// The mode is taken from the null input before a blank Recipe replaces it.
				IsNewRecipeMode = (Recipe == null);
				if (Recipe == null)
				{
					Recipe = new Recipe(null);
				}
			}

			if (initData is Tuple<Recipe, bool>)
			{
				Recipe = ((Tuple<Recipe, bool>)initData).Item1;
				IsNewRecipeMode = ((Tuple<Recipe, bool>)initData).Item2;
			}

			// Clears per-edit state that a previous Init may have left behind.
			this.yield = null;
			this.servingsize = null;

			// Wraps the recipe's stored entries. Recalculate later writes this list back to
			// Recipe.Ingredients.
			Ingredients = new ObservableList<IngredientModel>(Recipe.Ingredients.Select(i => new IngredientModel(i)));

			// Reset before the rows are built, so the rows start with the recipe's total weight as
			// their display grams.
			this.Is100GramModeSelected = false;
			this.InitFoodItemNutritionsModels();

			this.HasIngredients = Ingredients.Count > 0;
			this.RaisePropertyChanged(nameof(IngredientsInvalidMessage));
			this.RaisePropertyChanged(nameof(this.Yield));
		}

		protected override void ViewIsAppearing(object sender, EventArgs e)
		{
			base.ViewIsAppearing(sender, e);

			// Delay data refresh and rebuild here instead of Init() because otherwise it holds the page transition by a noticeable time.
			this.BindPhotos();
		}

		private void ExecuteDoneCommand()
		{
			Session.RecordEvent("Recipe.Done");
			// Upserts in either mode. The caller receives the Recipe when it is new, otherwise
			// true.
			Storage.UpsertRecipe(Recipe);
			DataMessage.Send(DataMessage.Message.DataFileChanged, DataMessage.DataFile.Recipes, false);
			// Done closes this page with animation and as a modal.
			SafePopPageModel(returnedData: IsNewRecipeMode ? Recipe : (object)true, animate: true, modal: true);
		}

		public override void ReverseInit(object returnedData)
		{
			Session.RecordTrace("Recipe.ReverseInit", null);

			// For a photo message, the file is deleted first when asked. For a recipe photo, the
			// main picture is then cleared on delete or set to the returned file.
			if (returnedData is PhotoPageMessage)
			{
				var message = (PhotoPageMessage)returnedData;

				if (message.IsDeleteRequest)
				{
					PictureService.DeletePhoto(message.Filename);
				}

				if (message.PhotoClass == Framework.Enums.PhotoClass.Recipe)
				{
					if (message.IsDeleteRequest)
					{
						SetPicture(null, true);
					}
					else
					{
						SetPicture(message.Filename, true);
					}
				}

				// Runs for any photo message, and is a no-op in new mode.
				StartSave();
			}

			if (returnedData is Framework.Models.Entry)
			{
				Ingredients.Add(new IngredientModel((Framework.Models.Entry)returnedData));
				Recalculate();
			}
			// A bool result reloads each ingredient's data before recalculating.
			if (returnedData is bool)
			{
				foreach (var item in Ingredients)
				{
					item.Refresh();
				}
				Recalculate();
			}
		}

		/// <summary>
		/// Rebind is false when selecting from the strip, because the strip's selection flags were
		/// already updated in place.
		/// </summary>
		private void SetPicture(string name, bool Rebind)
		{
			Recipe.Picture = name;
			this.RaisePropertyChanged(nameof(this.Image));
			this.RaisePropertyChanged(nameof(this.HasImage));
			this.RaisePropertyChanged(nameof(this.ShowFab));
			this.RaisePropertyChanged(nameof(this.ShowTakePictureButton));

			if (Rebind)
			{
				this.BindPhotos();
			}
		}

		private void ExecuteTapPictureCommand()
		{
			Session.RecordEvent("Recipe.TapPicture");

			if (HasImage)
			{
				// With a picture, tapping opens the photo viewer. Without one, it starts the
				// camera flow instead.
				this.SafePushPageModel<PhotoPageModel>(new PhotoPageMessage(Recipe.Picture, Name, Framework.Enums.PhotoClass.Recipe), false, true);
			}
			else
			{
				TakePictureCommand.Execute(null);
			}
		}

		private void ExecutePhotoTappedCommand(PhotoButtonModel photoButton)
		{
			// Tapping the selected photo opens the viewer. Tapping another makes it the main
			// picture and marks only that button selected.
			if (photoButton.IsSelected)
			{
				this.SafePushPageModel<PhotoPageModel>(new PhotoPageMessage(Recipe.Picture, Name, Framework.Enums.PhotoClass.Recipe), false, true);
			}
			else
			{
				foreach (var photo in RecipePhotos.Photos)
				{
					photo.IsSelected = (photo == photoButton);
				}
				SetPicture(photoButton.Filename, false);
				StartSave();
			}
		}

		/// <summary>
		/// async void. The 500 ms delay keeps the photo lookups off the page transition. The strips
		/// are created on the first call and reused afterwards, and only their Photos lists are
		/// replaced.
		/// </summary>
		private async void BindPhotos()
		{
			await Task.Delay(500);

			if (this.RecipePhotos == null)
			{
				this.RecipePhotos = new PhotoStripModel(Name, new ObservableList<PhotoButtonModel>(), new SafeCommand<PhotoButtonModel>(this.ExecutePhotoTappedCommand));
				this.NutritionPhotos = new PhotoStripModel(AppResources.Nutrition, new ObservableList<PhotoButtonModel>(), this.SafePushPageModelCommand<PhotoButtonModel, PhotoPageModel>((PhotoButtonModel photo) => { return new PhotoPageMessage(photo.Filename, Name, Framework.Enums.PhotoClass.Nutrition); }, false, true));
				this.InstructionsPhotos = new PhotoStripModel(AppResources.Instructions, new ObservableList<PhotoButtonModel>(), this.SafePushPageModelCommand<PhotoButtonModel, PhotoPageModel>((PhotoButtonModel photo) => { return new PhotoPageMessage(photo.Filename, Name, Framework.Enums.PhotoClass.Instructions); }, false, true));
			}

			{
				var filenames = new ObservableList<PhotoButtonModel>();
				foreach (var filename in PictureService.EnumeratePhotos(Framework.Enums.PhotoClass.Recipe, this.Name))
				{
					// The recipe's main picture is marked selected by matching its filename.
					filenames.Add(new PhotoButtonModel(filename, Recipe.Picture == filename));
				}
				this.RecipePhotos.Photos = filenames;
			}

			{
				var filenames = new ObservableList<PhotoButtonModel>();
				foreach (var filename in PictureService.EnumeratePhotos(Framework.Enums.PhotoClass.Nutrition, this.Name))
				{
					filenames.Add(new PhotoButtonModel(filename, false));
				}
				this.NutritionPhotos.Photos = filenames;
			}

			{
				var filenames = new ObservableList<PhotoButtonModel>();
				foreach (var filename in PictureService.EnumeratePhotos(Framework.Enums.PhotoClass.Instructions, this.Name))
				{
					filenames.Add(new PhotoButtonModel(filename, false));
				}
				this.InstructionsPhotos.Photos = filenames;
			}

			// HasRecipePhotos follows the recipe strip only.
			this.HasRecipePhotos = this.RecipePhotos.Photos.Count > 0;

			// ShowTakeNutritionPhotoButton depends on HasNutritionImage, which new nutrition
			// photos can change.
			this.RaisePropertyChanged(nameof(this.ShowTakeNutritionPhotoButton));
		}

		private void UpdateYield()
		{
			// Update the weight/cup, so we can convert between cups and grams
			if (Recipe.Yield.IsValid && (Gram ?? 0) > 0)
			{
				if (this.servingsize == null)
				{
					// BestMatch is called once per Init, so later yield edits update the same
					// serving-size entry.
					this.servingsize = Recipe.ServingSizes.BestMatch(Recipe.Yield);
				}
				Recipe.ServingSizes.UpdateServingSize(this.servingsize, Recipe.Yield, Gram.Value);
			}

			this.RaisePropertyChanged(nameof(this.WeightPerCaption));
		}

		private void Recalculate()
		{
			try
			{
				// Starts at 0, and each term falls back to 0, so the total never becomes null.
				// Example: 200 g plus an unconvertible item plus 150 g gives 350.
				float? gram = 0;
				foreach (IngredientModel model in Ingredients)
				{
					// An ingredient whose amount cannot be turned into grams counts as 0 g, as
					// in Entry.CalculateWeight.
					gram += model.Entry.Item.ServingSizes.GetWeight(model.Entry.TotalAmount) ?? 0;
				}
				this.Gram = gram;

				foreach (var property in UserSettingsUtils.AllStoredNutrition)
				{
					// Lifted addition: if any ingredient returns null for this property, the whole
					// sum becomes null.
					float? value = 0;

					foreach (IngredientModel model in Ingredients)
					{
						value += model.Entry.GetPropertyValue(property);
					}

					// Stored from the totals. RefreshNutrition reads the value back as each row's
					// Per100Gram.
					Recipe.Nutrition.SetValue(property, gram, value);
				}

				RefreshNutrition();
				// The recipe's ingredient list is rebuilt from the view list on every
				// recalculation.
				Recipe.Ingredients = Ingredients.Select(i => i.Entry).ToList();
				UpdateYield();
				HasIngredients = Ingredients.Count > 0;
				this.RaisePropertyChanged(nameof(IngredientsInvalidMessage));

				StartSave();
			}
			catch (Exception ex)
			{
				Logger.Warning(ex, "Recalculate");
			}
		}

		private bool CanSaveNewFoodItem()
		{
			return !string.IsNullOrEmpty(Name);
		}

		private void ExecuteSelectNutritionViewCommand(string value)
		{
			Session.RecordEvent("Recipe.SelectNutrition");

			// The command parameter must parse as a bool, such as "True" or "False".
			var newValue = bool.Parse(value);
			if (newValue == Is100GramModeSelected)
			{
				return;
			}

			Is100GramModeSelected = newValue;
			RefreshNutritionDisplayGrams();
		}

		private void RefreshNutritionDisplayGrams()
		{
			// 100 in per-100 g mode, otherwise the recipe's total weight.
			var gramValue = Is100GramModeSelected ? 100 : Gram;
			foreach (var row in FoodItemNutritionsList)
			{
				row.DisplayGrams = gramValue;
			}
		}

		private void RefreshNutrition()
		{
			// Unlike RefreshNutritionDisplayGrams, this also reloads each row's stored value after
			// a recalculation.
			var gramValue = Is100GramModeSelected ? 100 : Gram;
			foreach (var row in FoodItemNutritionsList)
			{
				row.Per100Gram = Recipe.Nutrition.GetValue(row.Property);
				row.DisplayGrams = gramValue;
			}
		}

		private void InitFoodItemNutritionsModels()
		{
			bool isPremium = AppStats.IsPremium;
			this.FoodItemNutritionsList = new ObservableList<NutritionRowModel>();

			var gramValue = Is100GramModeSelected ? 100 : Gram;

			foreach (var property in UserSettings.SelectedProperties)
			{
				// A property is skipped only when the user is premium and IsLockingNutrition is
				// true for it.
				if (!isPremium || !UserSettingsUtils.IsLockingNutrition(property))
				{
					var value = this.Recipe.Nutrition.GetValue(property);
					this.FoodItemNutritionsList.Add(new NutritionRowModel(property, value, gramValue));
				}
			}
		}

		private void ExecuteCancelCommand()
		{
			Session.RecordEvent("Recipe.Cancel");
			// Cancel returns false to the caller and stores nothing.
			this.SafePopPageModel(returnedData: false, animate: true, modal: true);
		}

		/// <summary>
		/// This hack will remove parent page model from navigation
		/// Use this only if you want to pop current page with parent,
		///   and show grandparent page to user
		/// </summary>
		private void RemoveParentPageModelFromNavigation()
		{
			var grandparentPageModel = PreviousPageModel.PreviousPageModel;
			PreviousPageModel.RaisePageWasPopped();
			PreviousPageModel.CurrentPage.Navigation.RemovePage(PreviousPageModel.CurrentPage);
			PreviousPageModel = grandparentPageModel;
		}

		private async void ExecuteDeleteCommand()
		{
			// Declining the confirmation leaves the recipe untouched.
			var decision = await this.DisplayAlert(AppResources.Alert_AreYouSure, AppResources.Alert_ItemWillBeDeletedPermanently, AppResources.Ok, AppResources.Cancel);
			if (!decision)
			{
				return;
			}

			Storage.DeleteRecipe(Recipe);
			DataMessage.Send(DataMessage.Message.DataFileChanged, DataMessage.DataFile.Recipes, false);
			// After a delete, the page is popped with null as the returned data.
			SafePopPageModel(null, animate: true, modal: true);
		}

		private async void StartSave()
		{
			// New recipes are not autosaved.
			if (IsNewRecipeMode)
			{
				return;
			}

			// The change is announced on every edit, even when a save is already pending.
			DataMessage.Send(DataMessage.Message.DataFileChanged, DataMessage.DataFile.Recipes, false);

			// While a save is pending, this call adds no upsert. The pending upsert writes the
			// same Recipe object after its delay, so earlier edits are included.
			if (saving)
			{
				return;
			}

			this.saving = true;

			try
			{
				// Delay.  Note Storage.UpsertRecipe() blocks the UI thread
				await Task.Delay(2000);

				Session.RecordTrace("Recipe.StartSave", null);

				// Upserts the recipe, then announces the change again once the data is stored.
				Storage.UpsertRecipe(Recipe);

				DataMessage.Send(DataMessage.Message.DataFileChanged, DataMessage.DataFile.Recipes, false);
			}
			finally
			{
				// Cleared even if the upsert throws, so later edits can start a new save.
				this.saving = false;
			}
		}
	}
}
