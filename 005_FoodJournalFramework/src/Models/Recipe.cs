/*
 * A food item that also carries recipe details, ingredient entries, a yield used as its default
 * amount, and a gram weight kept for storage as a string.
 */
namespace FoodJournal.Framework.Models
{
    using System.Collections.Generic;

    using Enums;

    public class Recipe : FoodItem
    {
        public Amount Yield { get; set; }

        public float? Gram { get; set; } // DB Compat only

        /// <summary>
        /// DB Compat Interface.
        /// </summary>
        public string Weight
        {
            // Reads and writes Gram through Amount's storage text; an unparsable value sets Gram
            // to null.
            get => Amount.FromGram(Gram).ToStorageString();
            set
            {
                var parsedamount = Amount.Parse(value);
                if (parsedamount.IsValid)
                {
                    Gram = parsedamount.Value;
                }
                else
                {
                    Gram = null;
                }
            }
        }

        public int CookingTime { get; set; }

        public RecipeDifficulty Difficulty { get; set; }

        public bool IsPublic { get; set; }

        public string Picture { get; set; }

        public string Instructions { get; set; }

        public bool IsDeleted { get; set; }

        public List<Entry> Ingredients { get; set; } = new List<Entry>();

        /// <summary>
        /// Each new recipe starts with the local time at construction, as text.
        /// </summary>
        public string Key { get; set; } = System.DateTime.Now.ToString();

        public Recipe(string Text)
            : base(Text)
        {
        }

        public override Amount DefaultAmount => Yield;
    }
}
