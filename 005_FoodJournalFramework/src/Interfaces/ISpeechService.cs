/*
 * Speech recognition: a Supported flag, and RecognizeOne returning the recognised text through a
 * callback.
 */
using System;

namespace FoodJournal.Framework.Interfaces
{
	public interface ISpeechService
	{
		bool Supported { get; }

        void RecognizeOne(Action<string> ReturnAction);
	}
}
