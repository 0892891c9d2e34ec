using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FoodJournal.Framework;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Interfaces;

namespace FoodJournal.Helpers
{
	/// <summary>
	/// Merges a backend list into a bound collection in place, so the display keeps its binding.
	/// </summary>
	public static class ObservableCollectionHelper
	{
        /// <summary>
        /// Merges a destination collection with a model from a backend API (e.g. LoadList).  Optimally, make one small change, e.g. inserting a value.
        /// Other options are deleting a value or making no changes.  If we're simply re-ordering values, it won't work, but
        /// it will just do a complete Clear/Replace.
        /// 
        ///  This routine merges values into the destination collection - without ruining the one-time
        ///  binding that may be in place to display data.  
        /// </summary>
        public static void MergeOneChange<TModel, TObject>(this ObservableCollection<TModel> destination, IList<TObject> source,
		 Func<TModel, TObject, bool> ismodelforobject, Func<TObject, TModel> MakeModel, string Context)
        {
            var sessionService = IOCContainer.Resolve<ISessionService>();
            var elapsed = (DateTime.Now - sessionService.SessionStartTime).TotalMilliseconds;

            var et = elapsed.ToString();

            try
            {
                // Adds elapsed session milliseconds and both counts to the context. Only the
                // failure report and LastChangeContext use it.
                Context += $"({et}:{source.Count},{destination.Count}:{destination.ToString()})";
                bool cacheMiss = true;

                try
                {
                    // An empty source clears and returns early, skipping the rebuild below. The
                    // finally block still records the context.
                    if (source.Count == 0)
                    {
                        if (destination.Count != 0)
                            destination.Clear();
                        return;
                    }

                    // If the same number of objects & same value all the way through, no cache miss.
                    int srcCount = source.Count;
                    int dstCount = destination.Count;

                    // With equal counts nothing is changed in place. Any mismatch at any position
                    // forces the full rebuild.
                    if (srcCount == dstCount)
                    {
                        cacheMiss = false;
                        for (int i = 0; i < srcCount; i++)
                        {
                            if (!ismodelforobject(destination[i], source[i]))
                                cacheMiss = true;
                        }
                    }

                    // If there are more objects coming from the sever/API than our current list, scan to find it insert it.
                    // Cannot handle inserting/adding 2.  What if you insert in the middle, and then append
                    if (srcCount == dstCount + 1)
                    {
                        cacheMiss = false;
                        int posdiff = -1;
                        int dstskew = 0;
                        // After the first miss, dstskew reads the destination one position back.
                        // For dst [A,C] and src [A,B,C], B misses at 1 and C then matches dst[1],
                        // so B is inserted at 1. The i - dstskew == dstCount test is checked
                        // first, so an append counts as the miss without indexing past the end.
                        for (int i = 0; i < srcCount; i++)
                        {
                            // If we've skewed off the end of the list, we're appending - that counts as the miss.
                            if (i - dstskew == dstCount || !ismodelforobject(destination[i - dstskew], source[i]))
                            {
                                if (posdiff == -1)          // First miss?  Note the position in posdiff & skew to next position.
                                {
                                    posdiff = i;
                                    dstskew = 1;
                                }
                                else                        // Second miss?  That's too many to handle - reload. (The posdiff == -2 means two inserts)
                                {
                                    posdiff = -2;
                                }
                            }
                        }
                        // posdiff -2 means a second miss, so the list is rebuilt instead.
                        if (posdiff <= -1)              // Zero or two inserts?  We're done.
                        {
                            cacheMiss = true;
                        }
                        else
                        {
                            TModel obj = MakeModel(source[posdiff]);
                            destination.Insert(posdiff, obj);
                        }
                    }

                    if (srcCount == dstCount - 1)
                    {
                        cacheMiss = false;
                        int removepos = -1;
                        int signSkew = 0;
                        // After the first miss, signSkew reads one position ahead, and i + 1 stays
                        // below dstCount. For dst [A,B,C] and src [A,C], B misses at 1, so
                        // position 1 is removed. Removing only the last item finds no miss, so it
                        // goes through the full rebuild.
                        for (int i = 0; i < srcCount; i++)
                        {
                            if (!ismodelforobject(destination[i + signSkew], source[i]))
                            {
                                if (removepos == -1)        // Find one miss, load the rest -1 up. (i.e. Negative skew - load the position a-head)
                                {
                                    removepos = i;
                                    signSkew = 1;
                                }
                                else                        // Miss two, punt.
                                    removepos = -2;
                            }

                        }
                        if (removepos <= -1)          // Zero or two removals?  We're done.
                        {
                            cacheMiss = true;
                        }
                        else
                        {
                            destination.RemoveAt(removepos);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // ExceptionReported is static, so only the first failure in the process is
                    // logged. Later failures fall back to the rebuild without logging.
                    if (!ExceptionReported)
                        Logger.Warning(ex, new Dictionary<string, string>() {
                            {"Context", Context },
                            {"LastContext", LastChangeContext }
                        },"MergeOneChange");
                    ExceptionReported = true;
                    // A throw from the predicate or MakeModel in the partial merge falls back to a
                    // full rebuild.
                    cacheMiss = true;
                }

                if (cacheMiss)
                {
                    // Raises one Reset, then one Add notification per item.
                    destination.Clear();
                    foreach (var item in source)
                    {
                        destination.Add(MakeModel(item));
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures during the rebuild itself, for example from MakeModel. The
                // destination can then be left partly filled.
                if (!ExceptionReported)
                    Logger.Warning(ex, new Dictionary<string, string>() {
                            {"Context", Context },
                            {"LastContext", LastChangeContext }
                    },
                        "MergeOneChange");
                ExceptionReported = true;
            }
            finally
            {
                // Each call's context is kept so the next failure report can show the call before
                // it.
                LastChangeContext = Context;
            }
        }

        private static bool ExceptionReported = false;
        public static string LastChangeContext;
    }
}
