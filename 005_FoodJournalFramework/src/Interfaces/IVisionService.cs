/*
 * Image classification: load label lists and model byte arrays, then Predict reports label and
 * probability pairs through a callback.
 */
using System;
using System.Collections.Generic;

using FoodJournal.Framework.Enums;

namespace FoodJournal.Framework.Interfaces
{
	public interface IVisionService
	{
		bool ReadModels(List<string> labels, List<byte[]> models);

		void Predict(byte[] image, Action<IEnumerable<(string label, float prob)>> reportresult);
    }
}
