/*
 * Adapts the page-model navigation interface to a master-detail layout. A push replaces the detail
 * pane through the container instead of stacking a page. Popping to root restores the master page
 * model's default detail. Alerts and the pop that takes data are forwarded to the master page
 * model's own core methods, and every other member throws NotSupportedException. The master's
 * CoreMethods is captured once in the constructor, so it must already be set on the master page
 * model when this object is built.
 */
using System;
using System.Threading.Tasks;
using FoodJournal.PageModels;
using FoodJournal.PageModels.Base;
using FreshMvvm;
using Xamarin.Forms;

namespace FoodJournal
{
	public class MasterDetailNavigationCoreMethods : IPageModelCoreMethods
	{
		/// <summary>
		/// PopToRoot casts this to ISplitMasterPage, so the master page model has to implement that
		/// interface.
		/// </summary>
		public BasePageModel MasterPage;
		public IPageModelCoreMethods CoreMethods;
		public MasterDetailNavigationContainer MasterDetailNavigationContainer;
		public MasterDetailNavigationCoreMethods(BasePageModel MasterPage, MasterDetailNavigationContainer MasterDetailNavigationContainer)
		{
			this.MasterPage = MasterPage;
			// This copies the reference at construction, so a CoreMethods assigned to the master
			// later is not seen here and the field stays as it was.
			CoreMethods = MasterPage.CoreMethods;
			this.MasterDetailNavigationContainer = MasterDetailNavigationContainer;
		}

		#region Implementing Interface
		Task IPageModelCoreMethods.DisplayAlert(string title, string message, string cancel)
		{
			return CoreMethods.DisplayAlert(title, message, cancel);
		}

		Task<bool> IPageModelCoreMethods.DisplayAlert(string title, string message, string accept, string cancel)
		{
			return CoreMethods.DisplayAlert(title, message, accept, cancel);
		}

		/// <summary>
		/// The modal and animate arguments are ignored. The detail pane is replaced through
		/// SetDetail with true as the third argument, where PopToRoot passes false. Nothing is
		/// awaited, so the task is already complete when SetDetail returns.
		/// </summary>
		public async Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel
		{
			MasterDetailNavigationContainer.SetDetail(typeof(T), data, true);
		}

		public async Task PopToRoot(bool animate)
		{
			// With "as", a master that does not implement ISplitMasterPage gives null, and the
			// next line then throws NullReferenceException.
			var splitPageModel = MasterPage as ISplitMasterPage;
			var tuple = splitPageModel.GetDefaultDetailPageModelTypeAndData();
			// Item1 is the page-model type and Item2 its data, passed as a pair to SetDetail;
			// animate is ignored.
			MasterDetailNavigationContainer.SetDetail(tuple.Item1, tuple.Item2, false);
		}

		public Task PopPageModel(object data, bool modal = false, bool animate = true)
		{
			// Unlike PushPageModel, this goes to the master's own navigation and not to the detail
			// container.
			return CoreMethods.PopPageModel(data, modal, animate);
		}

		public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
		{
			throw new NotSupportedException();
		}
		#endregion
		#region These methods aren't supported for Detail/Master Pages
		/// <summary>
		/// Each member below fails at once with NotSupportedException, so a caller must not reach
		/// them from a page model using this object.
		/// </summary>
		public Task PushPageModel<T, TPage>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel where TPage : Page
		{
			throw new NotSupportedException();
		}

		public Task PopPageModel(bool modal = false, bool animate = true)
		{
			throw new NotSupportedException();
		}

		public Task PushPageModel<T>(bool animate = true) where T : FreshBasePageModel
		{
			throw new NotSupportedException();
		}

		public Task PushPageModel<T, TPage>(bool animate = true) where T : FreshBasePageModel where TPage : Page
		{
			throw new NotSupportedException();
		}

		public Task PushPageModel(Type pageModelType, bool animate = true)
		{
			throw new NotSupportedException();
		}

		public void RemoveFromNavigation()
		{
			throw new NotSupportedException();
		}

		public void RemoveFromNavigation<TPageModel>(bool removeAll = false) where TPageModel : FreshBasePageModel
		{
			throw new NotSupportedException();
		}

		public Task<string> PushPageModelWithNewNavigation<T>(object data, bool animate = true) where T : FreshBasePageModel
		{
			throw new NotSupportedException();

		}

		public Task PushNewNavigationServiceModal(IFreshNavigationService newNavigationService, FreshBasePageModel[] basePageModels, bool animate = true)
		{
			throw new NotSupportedException();
		}

		public Task PushNewNavigationServiceModal(FreshTabbedNavigationContainer tabbedNavigationContainer, FreshBasePageModel basePageModel = null, bool animate = true)
		{
			throw new NotSupportedException();
		}

		public Task PushNewNavigationServiceModal(FreshMasterDetailNavigationContainer masterDetailContainer, FreshBasePageModel basePageModel = null, bool animate = true)
		{
			throw new NotSupportedException();
		}

		public Task PushNewNavigationServiceModal(IFreshNavigationService newNavigationService, FreshBasePageModel basePageModels, bool animate = true)
		{
			throw new NotSupportedException();
		}

		public Task PopModalNavigationService(bool animate = true)
		{
			throw new NotSupportedException();
		}

		public void SwitchOutRootNavigation(string navigationServiceName)
		{
			throw new NotSupportedException();
		}

		public Task<FreshBasePageModel> SwitchSelectedRootPageModel<T>() where T : FreshBasePageModel
		{
			throw new NotSupportedException();
		}

		public Task<FreshBasePageModel> SwitchSelectedTab<T>() where T : FreshBasePageModel
		{
			throw new NotSupportedException();
		}

		public Task<FreshBasePageModel> SwitchSelectedMaster<T>() where T : FreshBasePageModel
		{
			throw new NotSupportedException();
		}

		public void BatchBegin()
		{
			throw new NotSupportedException();
		}

		public void BatchCommit()
		{
			throw new NotSupportedException();
		}
		#endregion
	}
}
