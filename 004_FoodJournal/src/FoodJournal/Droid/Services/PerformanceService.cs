/*
 * Android performance service whose Start method does nothing.
 */
using Android.OS;
using FoodJournal.Framework.Interfaces;

namespace FoodJournal.Droid.Services
{
    class PerformanceService
    {
        public void Start()
        {

        }
    }
}
