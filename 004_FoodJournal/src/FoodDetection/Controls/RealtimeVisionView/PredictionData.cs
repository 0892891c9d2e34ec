using System.Collections.Generic;

namespace FoodDetection.Controls.RealtimeVisionView
{
    /// <summary>
    /// The labels and scores the vision models gave one frame, and the longest time a model took.
    /// </summary>
    public class PredictionData
    {
        public readonly List<(string Name, float Acc)> Labels;
        public int MS;

        public PredictionData(List<(string Name, float Acc)> labels, int ms)
        {
            Labels = labels;
            MS = ms;
        }

        public void Add(PredictionData other)
        {
            Labels.AddRange(other.Labels);
            if (other.MS > MS)
                MS = other.MS;
        }
    }
}
