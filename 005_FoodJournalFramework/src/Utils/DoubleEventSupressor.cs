using System;

namespace FoodJournal.Framework.Utils
{
    /// <summary>
    /// Android generates 3 Events per Single Touch and the 2nd +3rd occur 1-2 ms later
    /// </summary>
    public class DoubleEventSupressor
    {
        public int milliseconds;
        public DateTime LastSucess;

        public DoubleEventSupressor(int milliseconds = 50)
        {
            this.milliseconds = milliseconds;
        }

        public bool Proceed()
        {
            // Calls inside the window return false and do not extend it. LastSucess starts at
            // DateTime.MinValue, so the first call proceeds. With 50 ms, calls at 0, 20 and 60 ms
            // give true, false, true.
            if (LastSucess.AddMilliseconds(milliseconds) > DateTime.Now) return false;
            LastSucess = DateTime.Now;
            return true;
        }

        public void Suppress()
        {
            // Starts a window without proceeding.
            LastSucess = DateTime.Now;
        }
    }
}
