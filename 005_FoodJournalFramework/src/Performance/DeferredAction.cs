/*
 * Pairs a name with an action and keeps a static queue that PerformAll drains front-first. Each
 * queued action's exception is logged, and its name is recorded in done. Register itself does not
 * queue; it starts the action at once on the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FoodJournal.Framework.Logging;

namespace FoodJournal.Framework.Performance
{
    public class DeferredAction
    {
        public string Name;
        public Action Action;
        public DeferredAction(string Name, Action Action)
        {
            this.Name = Name;
            this.Action = Action;
        }

        static List<DeferredAction> queue = new List<DeferredAction>();
        static List<string> done = new List<string>();
        /// <summary>
        /// Name is not used. The task from Task.Run is not kept, so nothing here waits for the
        /// action or logs its exceptions.
        /// </summary>
        public static void Register(string Name,  Action Action)
        {
            Task.Run(Action);
        }

        /// <summary>
        /// Returns at once when the queue is empty; otherwise it only waits 2.5 seconds.
        /// </summary>
        public static async void Start()
        {
            if (queue.Count == 0) return;
            await Task.Delay(2500);
        }

        /// <summary>
        /// Each PerformOne removes the front entry, so the loop ends once every queued action has
        /// run.
        /// </summary>
        public static void PerformAll()
        {
            while (queue.Count > 0) PerformOne(null);
        }

        static void PerformOne(string preferred)
        {
            // Indexing an empty queue would throw; PerformAll calls this only while Count > 0.
            var action = queue[0];            
            if (action != null)
            {
                try
                {
                    action.Action();
                }
                catch (Exception ex)
                {
                    Logger.Warning(ex, "Deferred Action", action.Name, "PerformOne");
                }
                // Removal follows the try/catch, so an action that throws is still dequeued and
                // cannot stall PerformAll.
                queue.Remove(action);
                done.Add(action.Name);
            }
        }
    }
}
