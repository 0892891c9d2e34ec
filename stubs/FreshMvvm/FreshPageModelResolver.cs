// Stand-in for FreshMvvm's resolver: finds a page model's page by name, creates both and binds them.
using System;
using Xamarin.Forms;

namespace FreshMvvm
{
    public static class FreshPageModelResolver
    {
        public static IFreshPageModelMapper PageModelMapper { get; set; } = new FreshPageModelMapper();

        public static Page ResolvePageModel<T>() where T : FreshBasePageModel
        {
            return ResolvePageModel<T>(null);
        }

        public static Page ResolvePageModel<T>(object initData) where T : FreshBasePageModel
        {
            return ResolvePageModel(typeof(T), initData);
        }

        public static Page ResolvePageModel(Type type, object data)
        {
            return ResolvePageModel(type, data, null);
        }

        internal static Page ResolvePageModel(Type type, object data, FreshBasePageModel previousPageModel)
        {
            var pageModel = (FreshBasePageModel)Activator.CreateInstance(type);
            pageModel.PreviousPageModel = previousPageModel;
            var name = PageModelMapper.GetPageTypeName(type);
            var pageType = Type.GetType(name) ?? throw new InvalidOperationException(name + " not found");
            var page = (Page)Activator.CreateInstance(pageType);
            BindingPageModel(data, page, pageModel);
            return page;
        }

        /// <summary>
        /// Gives the page model its page and core methods, runs Init(data), then binds the page to it.
        /// </summary>
        public static Page BindingPageModel(object data, Page page, FreshBasePageModel model)
        {
            model.WirePage(page);
            model.CoreMethods = new PageModelCoreMethods(page, model);
            model.Init(data);
            page.BindingContext = model;
            return page;
        }
    }
}
