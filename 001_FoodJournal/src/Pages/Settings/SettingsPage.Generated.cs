using FoodJournal.BL.Services;
using FoodJournal.Controls.Graph.Views;
using FoodJournal.Database.Repositories;
using FoodJournal.Database.Services.Migration;
using FoodJournal.Database.Stores;
using FoodJournal.Framework.Platform;
using FoodJournal.Helpers;
using FoodJournal.Messages;
using FoodJournal.Models;
using FoodJournal.Models.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Settings
{
    public partial class SettingsPage : Xamarin.Forms.ContentPage
    {
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.ContentPage SettingsPageReference;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.StackLayout RemoveButton;
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::FoodJournal.Pages.Settings.SettingsPage));
            SettingsPageReference = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ContentPage>((global::Xamarin.Forms.Element)this, "SettingsPageReference");
            RemoveButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>((global::Xamarin.Forms.Element)this, "RemoveButton");
        }
    }
}
