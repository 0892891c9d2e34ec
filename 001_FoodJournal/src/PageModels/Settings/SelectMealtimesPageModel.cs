using System.Collections.Generic;
using System.Collections.ObjectModel;
using FoodJournal.Framework.Enums;
using FoodJournal.Models;
using System.Linq;
using FoodJournal.Helpers;
using FoodJournal.PageModels.Base;
using FoodJournal.BL.Utils;
using Xamarin.Forms;

namespace FoodJournal.PageModels.Settings
{
	/// <summary>
	/// Multi-select list of meal periods; pressing done returns the selected periods to the caller
	/// as a List&lt;Period&gt;.
	/// </summary>
	public class SelectMealtimesPageModel : BaseMultipleSelectPageModel<Period>
	{
		protected override void ExecuteDoneCommand()
		{
			var selectedItems = Items.Where(i => i.IsSelected).Select(o => o.Item).ToList();
			SafePopPageModel(selectedItems, true, true);
		}

		public override void Init(object initData)
		{
			base.Init(initData);


			Items = new ObservableCollection<SelectableItemModel<Period>>();
			// The caller must pass a List<Period>; any other type, null included, makes this cast
			// or the Contains below throw.
			var selectedItems = (List<Period>)initData;

			var showLocks = !AppStats.IsPremium;
            foreach (var item in UserSettingsUtils.AllPeriods)
			{
				// Without premium, every period ordered at or after SnackMorning in the enum is shown
				// locked, so the check relies on the enum order.
				Items.Add(new SelectableItemModel<Period>(item, item.GetLocalizedText(), selectedItems.Contains(item), showLocks && item >= Period.SnackMorning));
			}
		}
	}
}
