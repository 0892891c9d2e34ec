/*
 * Splits a progress bar of 100 units into three integer segments, using a day goal, the running
 * total and the amount added in a period. It also flags when the goal has been passed.
 */
namespace FoodJournal.Framework.Models
{
    using System;

    public class PeriodProgressBar
    {
        /// <summary>
        /// 计算进度条，突出显示给定列表的总数
        /// 返回三个百分比总和为100%
        /// </summary>
        /// <param name="dayGoal">用户的每日目标</param>
        /// <param name="runningTotal">可能大于dayGoal</param>
        /// <param name="periodAmount">期间添加的总数</param>
        public static Tuple<int, int, int, bool> CalculateProgressSizes(
            float? dayGoal,
            float? runningTotal,
            float? periodAmount)
        {
            // Any missing input gives null instead of a tuple.
            if (dayGoal == null || periodAmount == null || runningTotal == null)
            {
                return null;
            }

            float runpercent = (float)runningTotal / (float)dayGoal;
            float periodpercent = (float)periodAmount / (float)dayGoal;
            float sum = runpercent + periodpercent;

            int item1 = 0, item2 = 0, item3 = 0;
            bool goalExceeded = false;

            // Fractions are taken of the goal, and the int casts truncate; for example, goal 2000,
            // running total 1000 and period 500 give 50, 25 and 25.
            if (sum <= 1)
            {
                item1 = (int)(runpercent * 100);
                item2 = (int)(periodpercent * 100);
                item3 = (int)((1 - sum) * 100);
            }
            else if (runpercent <= 1)
            {
                // The goal is passed during the period: item2 is the overshoot and item1 the rest.
                // A total of 1500 and a period of 1000 against a goal of 2000 give 75 and 25.
                item2 = (int)((sum - 1) * 100);
                item1 = 100 - item2;
                goalExceeded = true;
            }
            else if (sum <= 2)
            {
                // The goal was already passed before the period: item3 is the earlier overshoot. A
                // total of 2400 and a period of 400 against 2000 give 60, 20 and 20.
                item3 = (int)((runpercent - 1) * 100);
                item2 = (int)(periodpercent * 100);
                item1 = 100 - item3 - item2;
                goalExceeded = true;
            }
            else
            {
                // With the running total already over the goal and the sum over twice the goal,
                // the whole bar goes to item2.
                item2 = 100; // all
                goalExceeded = true;
            }

            return new Tuple<int, int, int, bool>(item1, item2, item3, goalExceeded);
        }
    }
}
