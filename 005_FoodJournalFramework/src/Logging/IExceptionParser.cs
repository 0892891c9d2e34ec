/*
 * Adds details about an exception into a dictionary the caller supplies.
 */
using System;
using System.Collections.Generic;

namespace FoodJournal.Framework.Logging
{
	public interface IExceptionParser
	{
		void Parse(Exception ex, Dictionary<string, string> details);
	}
}
