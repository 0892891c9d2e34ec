namespace FoodJournal.Models
{
    /// <summary>
    /// A captioned row that can be selected. The item argument is only taken for the typed
    /// subclass, which keeps it.
    /// </summary>
    public class SelectableItemModel : BaseModel
    {
        string caption;
        bool isSelected;

        public SelectableItemModel(object item, string caption, bool isSelected)
        {
            this.caption = caption;
            this.isSelected = isSelected;
        }

        public string Caption
        {
            get => caption;
            set
            {
                if (caption == value) return;
                caption = value;
                OnPropertyChanged(nameof(Caption));
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }

    /// <summary>
    /// Selectable row for a value of T; a locked row is offered but needs premium to be chosen.
    /// </summary>
    public class SelectableItemModel<T> : SelectableItemModel
    {
        bool isLocked;

        public SelectableItemModel(T item, string caption, bool isSelected, bool isLocked = false)
            : base(item, caption, isSelected)
        {
            Item = item;
            this.isLocked = isLocked;
        }

        public T Item { get; }

        public bool IsLocked
        {
            get => isLocked;
            set
            {
                if (isLocked == value) return;
                isLocked = value;
                OnPropertyChanged(nameof(IsLocked));
            }
        }
    }
}
