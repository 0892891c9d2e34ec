using System;
using System.Collections.Generic;
using System.Globalization;
using FoodJournal.Framework.Utils;

namespace FoodJournal.Framework.Models
{
    /// <summary>
    /// A quantity with its unit text, such as "250 g", "1 cup" or "2 slice". default(Amount) is invalid.
    /// </summary>
    public struct Amount
    {
        /// <summary>
        /// Conventional measures, each with its kind and its size in grams (weights) or milliliters (volumes).
        /// </summary>
        static readonly Dictionary<string, (UnitKind kind, float size)> units = new Dictionary<string, (UnitKind, float)>(StringComparer.OrdinalIgnoreCase)
        {
            { "g", (UnitKind.MetricWeight, 1) }, { "gram", (UnitKind.MetricWeight, 1) }, { "grams", (UnitKind.MetricWeight, 1) },
            { "kg", (UnitKind.MetricWeight, 1000) }, { "mg", (UnitKind.MetricWeight, 0.001f) },
            { "oz", (UnitKind.StandardWeight, 1 / Conversion.OZperGram) }, { "ounce", (UnitKind.StandardWeight, 1 / Conversion.OZperGram) },
            { "lb", (UnitKind.StandardWeight, 1000 / Conversion.PoundPerKG) }, { "lbs", (UnitKind.StandardWeight, 1000 / Conversion.PoundPerKG) },
            { "ml", (UnitKind.MetricVolume, 1) }, { "l", (UnitKind.MetricVolume, 1000) },
            { "cup", (UnitKind.StandardVolume, 236.588f) }, { "cups", (UnitKind.StandardVolume, 236.588f) },
            { "tbsp", (UnitKind.StandardVolume, 14.787f) }, { "tsp", (UnitKind.StandardVolume, 4.929f) },
            { "fl oz", (UnitKind.StandardVolume, 29.574f) },
        };

        public float Value { get; }
        public string Unit { get; }
        public bool IsValid { get; }

        public Amount(float value, string unit)
        {
            Value = value;
            Unit = unit?.Trim() ?? "";
            IsValid = !float.IsNaN(value);
        }

        public static Amount DefaultAmount => new Amount(100, "g");

        public bool IsZero => !IsValid || Value == 0;

        public bool IsStandardUnit => IsValid && units.ContainsKey(Unit);

        bool IsWeight => IsStandardUnit && (units[Unit].kind == UnitKind.MetricWeight || units[Unit].kind == UnitKind.StandardWeight);

        /// <summary>
        /// Grams for weight units, milliliters for volume units, null for item units such as "slice".
        /// </summary>
        internal float? BaseQuantity => IsStandardUnit ? Value * units[Unit].size : (float?)null;

        internal bool IsSameKind(Amount other) => IsStandardUnit && other.IsStandardUnit && IsWeight == other.IsWeight;

        public static Amount FromGram(float? gram) => gram.HasValue ? new Amount(gram.Value, "g") : default(Amount);

        /// <summary>
        /// Reads "number unit" in storage or UI form ("1.5 cup", "1,5 cup", "250g"); never throws, gives an invalid amount instead.
        /// </summary>
        public static Amount Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return default(Amount);
            text = text.Trim();
            int end = 0;
            while (end < text.Length && (char.IsDigit(text[end]) || text[end] == '.' || text[end] == ','))
                end++;
            if (!float.TryParse(text.Substring(0, end).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                return default(Amount);
            return new Amount(value, text.Substring(end));
        }

        public static implicit operator Amount(string text) => Parse(text);

        public static Amount operator *(Amount amount, float scale) => amount.IsValid ? new Amount(amount.Value * scale, amount.Unit) : amount;

        /// <summary>
        /// How many of the second amount make the first, e.g. 150 g / 100 g = 1.5; units of one kind are converted.
        /// </summary>
        public static float operator /(Amount amount, Amount per)
        {
            if (!string.Equals(amount.Unit, per.Unit, StringComparison.OrdinalIgnoreCase) && amount.IsSameKind(per))
                return amount.BaseQuantity.Value / per.BaseQuantity.Value;
            return amount.Value / per.Value;
        }

        string Format(IFormatProvider culture) => Unit.Length == 0 ? Value.ToString("0.###", culture) : Value.ToString("0.###", culture) + " " + Unit;

        public override string ToString() => ToString(true);

        /// <summary>
        /// The user's number format for captions (true), or the storage form for logs (false).
        /// </summary>
        public string ToString(bool forUI) => IsValid ? Format(forUI ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture) : "";

        public string ToStorageString() => IsValid ? Format(CultureInfo.InvariantCulture) : null;
    }
}
