using Xamarin.Forms;

namespace FoodJournal.Controls
{
    /// <summary>
    /// A toolbar item that shows or hides itself by joining or leaving its page's ToolbarItems.
    /// </summary>
    public class BindableToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(BindableToolbarItem), true,
            propertyChanged: (bindable, oldValue, newValue) => ((BindableToolbarItem)bindable).UpdateVisibility());

        private Page page;

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent is Page parentPage)
            {
                page = parentPage;
                UpdateVisibility();
            }
        }

        private void UpdateVisibility()
        {
            if (page == null)
                return;

            // Deferred: the page walks its ToolbarItems while it hands them a new binding context.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!IsVisible)
                    page.ToolbarItems.Remove(this);
                else if (!page.ToolbarItems.Contains(this))
                    page.ToolbarItems.Add(this);
            });
        }
    }
}
