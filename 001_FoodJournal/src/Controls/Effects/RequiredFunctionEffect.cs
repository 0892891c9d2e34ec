namespace FoodJournal.Controls.Effects
{
    /// <summary>
    /// A required mark whose validity comes from the bound message: null means valid.
    /// </summary>
    public class RequiredFunctionEffect : Required
    {
        public string Message { get; set; }
    }
}
