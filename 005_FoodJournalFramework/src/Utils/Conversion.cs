/*
 * Each factor converts the second unit in its name into the first by multiplying.
 */
namespace FoodJournal.Framework.Utils
{
    public static class Conversion
    {
        public const float PoundPerKG = 2.20462f;
        public const float FeetPerCM = 0.0328084f;
        /// <summary>
        /// 100 kJ × 0.239 gives about 23.9 kcal.
        /// </summary>
        public const float kCalPerKj = 0.23900573f;
        public const float OZperGram = 0.03527396f;
        public const float MilePerKilometer = 0.62137276f;
    }
}
