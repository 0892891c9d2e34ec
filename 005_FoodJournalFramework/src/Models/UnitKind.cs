/*
 * Splits units into standard or metric, volume or weight; StandardVolume is the default.
 */
namespace FoodJournal.Framework.Models
{
    public enum UnitKind
    {
        StandardVolume,
        MetricVolume,
        StandardWeight,
        MetricWeight
    }
}
