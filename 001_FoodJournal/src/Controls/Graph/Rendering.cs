/*
 * Rect is built from two corners and keeps width and height. RenderParameters holds the graph's
 * scroll offset as a committed base plus the current drag. It also runs a decaying fling that
 * BeforeDraw advances once per frame, while InvalidateNeeded tells the caller to keep redrawing.
 */
using System;
namespace FoodJournal.Controls.Graph {
	public struct Rect {
		public int x;
		public int y;
		public int w;
		public int h;

		public Rect(int x1, int y1, int x2, int y2) {
			x = x1;
			y = y1;
			w = x2 - x1;
			h = y2 - y1;
		}

		public int Height() {
			return h;
		}
		public int Width() {
			return w;
		}
		public int Left { get { return x; } }
		public int Right { get { return x+w; } }
		public int Top { get { return y; } }
		public int Bottom { get { return y+h; } }
	}

	public class RenderParameters {
		public event EventHandler ParametersChanged;
		double basetranslation;
		double translation;
		public double Translation { get { return basetranslation + translation;  } set {
				this.translation = value;
				// Keeps the total at or above zero: with a base of 100, setting -150 stores -100.
				if (translation + basetranslation < 0) translation = -basetranslation;
				if (ParametersChanged != null) ParametersChanged(this, new EventArgs());
			}
		}
		double FlingVelocity = 0;
		int FlingDirection = 0;
		public void BaseTranslation() {
			// Commits the current drag offset into the base and starts the next drag from zero.
			basetranslation += translation;
			translation = 0;
		}
		public void Fling(double velocity) {
			FlingStart = DateTime.Now;
			FlingVelocity = velocity;
			FlingDirection = Math.Sign(velocity);
			// animation
			if (ParametersChanged != null) ParametersChanged(this, new EventArgs());
		}


		/// <summary>
		/// Fling animation
		/// </summary>
		DateTime FlingStart = DateTime.MinValue;
		public void BeforeDraw() {
			if (FlingStart > DateTime.MinValue) {
				// perform a fling
				var timespan = DateTime.Now.Subtract(FlingStart).TotalSeconds;
				translation += timespan * FlingVelocity;
				// Velocity drops by 6000 per second each frame, so 1200 over 0.05 s moves 60 and
				// falls to 900. The fling ends when the sign flips or velocity reaches zero, and
				// translation changes here without the clamp or the event.
				FlingVelocity -= FlingDirection*(float)timespan * 6000;
				if (FlingVelocity * FlingDirection > 0) {
					FlingStart = DateTime.Now;
				} else {
					FlingStart = DateTime.MinValue;
				}
			}
		}
		public bool InvalidateNeeded() {
			return FlingStart != DateTime.MinValue;
		}
	}
}
