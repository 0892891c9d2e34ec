/*
 * Unit tests of framework models and the IOC container, run without a TestApp. They cover Amount
 * parsing, formatting and arithmetic, weights from a ServingSizeCollection, and recipe yield
 * sizes. They also check entry nutrition under amount and scale, and IOCContainer's single
 * instances and constructor injection.
 */
using System;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using Xunit;

namespace FoodJournal.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void AmountParsesStorageAndUITextAndRefusesOtherText()
        {
            // The comma is read as a decimal separator, while ToStorageString writes a dot.
            Amount cup = "1,5 cup";
            Assert.True(cup.IsValid);
            Assert.Equal(1.5f, cup.Value);
            Assert.Equal("cup", cup.Unit);
            Assert.Equal("1.5 cup", cup.ToStorageString());
            Assert.Equal(250f, Amount.Parse("250g").Value);
            Assert.False(Amount.Parse("").IsValid);
            // A null string converts to an invalid Amount instead of throwing.
            Assert.False(((Amount)(string)null).IsValid);
            Assert.False(Amount.Parse("a slice").IsValid);
            Assert.True(default(Amount).IsZero);
            // Round-tripping through the storage string keeps a fractional gram value.
            Assert.Equal(182.5f, Amount.Parse(Amount.FromGram(182.5f).ToStorageString()).Value);
        }

        [Fact]
        public void AmountArithmeticConvertsUnitsOfOneKind()
        {
            Assert.Equal(1.5f, Amount.Parse("150 g") / Amount.Parse("100 g"));
            Assert.Equal(4f, Amount.Parse("1 kg") / Amount.Parse("250 g"), 3);
            // Slices and mediums are not convertible, yet the division is expected to give 2, the
            // ratio of the two values.
            Assert.Equal(2f, Amount.Parse("2 slice") / Amount.Parse("1 medium"));
            Assert.Equal("3 slice", (Amount.Parse("1.5 slice") * 2).ToString(false));
            Assert.True(Amount.Parse("1 cup").IsStandardUnit);
            Assert.False(Amount.Parse("1 medium").IsStandardUnit);
        }

        [Fact]
        public void ServingSizesGiveWeightsThroughSizeUnitOrDensity()
        {
            var sizes = new ServingSizeCollection();
            // Each size is written as "amount=grams" and sizes are separated by "|"; the cup also
            // carries "&250", which the tbsp weight below depends on.
            sizes.Read("1 medium=182|1 cup=240&250");
            Assert.Equal("1 medium=182|1 cup=240&250", sizes.ToStorageString());
            Assert.Equal(364f, sizes.GetWeight("2 medium"));
            Assert.Equal(200f, sizes.GetWeight("200 g"));
            Assert.Equal(28.35f, sizes.GetWeight("1 oz").Value, 2);
            // The expected tbsp weight is 250 × 14.787 / 240 ≈ 15.40, computed through the cup
            // entry.
            Assert.Equal(250f * 14.787f / 240f, sizes.GetWeight("1 tbsp").Value, 2);
            // A unit with no matching size and no standard conversion gives null rather than zero.
            Assert.Null(sizes.GetWeight("1 slice"));
            Assert.Equal("1 medium", sizes.FirstAmount.ToString(false));
            // BestMatch keeps the requested amount "3 slice" even though no slice size exists.
            Assert.Equal("3 slice", sizes.BestMatch("3 slice").Amount.ToString(false));
        }

        [Fact]
        public void RecipeYieldSizeFollowsItsWeight()
        {
            var recipe = new Recipe("Soup") { Yield = "4 cup" };
            recipe.ServingSizes.UpdateServingSize(recipe.ServingSizes.BestMatch(recipe.Yield), recipe.Yield, 800);
            // Updating the same "4 cup" yield again replaces its weight rather than adding a size,
            // so 600 / 4 = 150 per cup and only one amount remains.
            recipe.ServingSizes.UpdateServingSize(null, "4 cup", 600);
            Assert.Equal(150f, recipe.ServingSizes.GetWeight("1 cup"));
            Assert.Single(recipe.ServingSizes.Amounts);
        }

        [Fact]
        public void EntryNutritionFollowsAmountAndScale()
        {
            var apple = new FoodItem("Apple");
            apple.ServingSizes.Read("1 medium=182");
            apple.Nutrition.Read("EC52|TF0.17");
            var entry = new Entry(DateTime.Today, Period.Breakfast, apple);
            // With no amount set, the entry uses the first serving size: 182 g at 52 calories per
            // 100 g gives 94.64.
            Assert.Equal(94.64f, entry.GetPropertyValue(NutritionPoint.Calories).Value, 2);
            Assert.True(entry.SetAmountAndScale("100 g", 1.5f));
            // Setting the same amount and scale again returns false, reporting no change.
            Assert.False(entry.SetAmountAndScale("100 g", 1.5f));
            // 100 g × 1.5 at 52 per 100 g gives 78.
            Assert.Equal(78f, entry.GetPropertyValue(NutritionPoint.Calories).Value, 2);
            // An item with no nutrition read and only a cup amount gives null calories, not zero.
            Assert.Null(new Entry(DateTime.Today, Period.Lunch, new FoodItem("Tea") { LastAmount = "1 cup" }).GetPropertyValue(NutritionPoint.Calories));
        }

        interface IGreeter { }
        class Greeter : IGreeter { }
        class OtherGreeter : IGreeter { }
        class NeedsGreeter { public IGreeter Greeter; public NeedsGreeter(IGreeter greeter) { Greeter = greeter; } }

        [Fact]
        public void IOCContainerKeepsOneInstanceAndRefusesUnregisteredTypes()
        {
            IOCContainer.Register<IGreeter, Greeter>();
            var first = IOCContainer.Resolve<IGreeter>();
            Assert.Same(first, IOCContainer.Resolve<IGreeter>());
            // The non-generic Resolve builds the unregistered NeedsGreeter and injects the same
            // IGreeter instance that is already registered.
            Assert.Same(first, ((NeedsGreeter)IOCContainer.Resolve(typeof(NeedsGreeter))).Greeter);
            IOCContainer.Register<IGreeter>(() => new OtherGreeter());
            Assert.IsType<OtherGreeter>(IOCContainer.Resolve<IGreeter>());
            // The generic Resolve refuses the same unregistered type by throwing
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => IOCContainer.Resolve<NeedsGreeter>());
        }
    }
}
