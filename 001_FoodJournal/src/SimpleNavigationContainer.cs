/*
 * Builds menu-driven pages on demand and switches between them when a menu item is selected.
 * AddPage adds a menu item. Unless the root page is already of that page-model type, it also
 * stores a deferred action that resolves the page the first time it is chosen. SetPage runs that
 * action once and drops it, then pops to the root. For any title other than the root title, it
 * then pushes the stored page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using FoodJournal.PageModels;
using FoodJournal.Messages;
using FreshMvvm;
using FoodJournal.DataStore.Interface;
using FoodJournal.Interfaces;
using FoodJournal.BL.Services;
using FoodJournal.PageModels.Base;

namespace FoodJournal
{
	public class SimpleNavigationContainer : FreshMvvm.FreshNavigationContainer, IRootNavigationContainer
	{
		public SimpleNavigationContainer(Page page, string RootTitle) : base(page)
		{
			this.RootTitle = RootTitle;
			NavigationMessage.Subscribe (this, NavigationMessage.Message.SelectMenuItem, MenuItemSelected);
			this.BarBackgroundColor = Color.White;
		}

		Dictionary<string, Action> DeferredPages = new Dictionary<string, Action> ();
		Dictionary<string, Page> Pages = new Dictionary<string, Page> ();
		string RootTitle;
			
		public void ClearMenu()
		{
			MenuPageModel.ClearMenu ();
		}

		public void AddPage<T>(string MenuName, string Image, string FontIcon, bool Bottom) where T : BasePageModel
		{
			if ((this.RootPage is T) == false) 
			{
				// Dictionary.Add throws if the same menu name is added twice.
				DeferredPages.Add(MenuName, () =>
						{
							var _Page = FreshPageModelResolver.ResolvePageModel<T>();

							Pages.Add(MenuName, _Page);
						});
			}

			MenuPageModel.AddMenuItem (MenuName, Image, FontIcon, Bottom);
		}

		void MenuItemSelected(NavigationMessage message)
		{
			SetPage(message.Data);
		}
		
		public void SetPage(string title)
		{
			if(DeferredPages.ContainsKey(title))
			{
				DeferredPages[title]();
				DeferredPages.Remove(title);
			}

			if (title == RootTitle) 
			{
				PopToRoot (true);
				return;
			}

			PopToRoot (true);

			// Throws KeyNotFoundException for a title that was never added through AddPage.
			var page = Pages [title];
			PushPage (page, null);
		} 
	}
}
