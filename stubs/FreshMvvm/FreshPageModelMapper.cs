// Stand-in for FreshMvvm's naming convention: …PageModels.XPageModel is shown by …Pages.XPage.
using System;
using System.Linq;
using Xamarin.Forms;

namespace FreshMvvm
{
    public interface IFreshPageModelMapper
    {
        string GetPageTypeName(Type pageModelType);
    }

    public class FreshPageModelMapper : IFreshPageModelMapper
    {
        /// <summary>
        /// Returns an assembly-qualified name. When the page sits in another namespace than the page
        /// model suggests, the page model's assembly is searched for the class name.
        /// </summary>
        public string GetPageTypeName(Type pageModelType)
        {
            var name = pageModelType.Name.EndsWith("PageModel") ? pageModelType.Name.Substring(0, pageModelType.Name.Length - "Model".Length) : pageModelType.Name;
            var fullName = pageModelType.Namespace?.Replace(".PageModels", ".Pages") + "." + name;
            var assembly = pageModelType.Assembly;
            var pageType = assembly.GetType(fullName) ?? assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Page).IsAssignableFrom(t));
            return pageType?.AssemblyQualifiedName ?? fullName + ", " + assembly.FullName;
        }
    }
}
