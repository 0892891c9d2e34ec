/*
 * Runs a photo through one or more TensorFlow image classifiers in parallel and reports the merged
 * label scores. ReadModels must be called first: it builds a predictor from each model byte array
 * and its label list, dropping any that fail to load. Predict then decodes the photo into a
 * 227x227 float buffer and hands it to every predictor at once. Each predictor calls
 * ReceiveResult, which adds its scores to a shared result under a lock and decrements a pending
 * counter; whichever finishes last passes all labels, highest score first, to the caller's
 * callback.
 */
using Android.Graphics;
using FoodDetection.Controls.RealtimeVisionView;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Logging;
using Org.Tensorflow.Contrib.Android;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(FoodJournal.Droid.Services.VisionService))]
namespace FoodJournal.Droid.Services
{
   public class VisionService : IVisionService
    {
        public bool ReadModels(List<string> labels, List<byte[]> models)
        {
            // Slot i pairs labels[i] with models[i]; a slot whose load throws stays null and is
            // removed after the loop.
            this.models = new ModelPredictor[models.Count];

            Parallel.For(0, labels.Count, (i) => {
                try { 

                using (var stream = new MemoryStream(models[i]))
                {
                    var tf = new TensorFlowInferenceInterface(stream);
                    // Label text holds one label per line, matched by index to the model's output
                    // scores.
                    var l = labels[i].Split('\n').ToList();

                        this.models[i] = new ModelPredictor(tf, l, ReceiveResult);
                    }

                }
                catch(Exception e)
                {
                    Logger.Warning(e, nameof(ReadModels));
                }
                 });

            this.models = this.models.Where(m => m != null).ToArray();

            // Returns true when at least one model loaded.
            return this.models.Length != 0 ;
        }

        class ModelPredictor
        {
            readonly TensorFlowInferenceInterface model;
            readonly List<string> labels;
            public Action<PredictionData> ReportResult;

            const int TimeoutMS = 3000;

            /// <summary>
            /// A model counts as busy for at most three seconds after starting.
            /// </summary>
            public bool Busy {  get { return DateTime.Now.AddMilliseconds(-TimeoutMS) < starttime; } }
            /// <summary>
            /// DateTime.MinValue marks the predictor as idle; Predict sets it to the current time
            /// while a run is in progress.
            /// </summary>
            public DateTime starttime = DateTime.MinValue;

            public ModelPredictor(TensorFlowInferenceInterface model, List<string> labels, Action<PredictionData> ReportResult )
            {
                this.model = model;
                this.labels = labels;
                this.ReportResult = ReportResult;
            }

            public void Predict(float[] image)
            {
                try
                {
                    starttime = DateTime.Now;

                    float[] output = new float[labels.Count];
                    // Feeds the pixels as a batch of one 227x227 image with 3 channels, then runs
                    // the graph and reads one score per label from the "loss" node.
                    model.Feed("Placeholder", image, 1, 227, 227, 3);
                    model.Run(new string[] { "loss" });
                    model.Fetch("loss", output);

                    int i = 0;

                    // The counter pairs each label with the score at the same index, and ToList
                    // runs the projection right away in order, e.g. labels ["a","b"] with output
                    // [0.1,0.9] give (a,0.1),(b,0.9).
                    var res = labels.Select(l => (l, output[i++])).ToList();

                    var ms = (int)DateTime.Now.Subtract(starttime).TotalMilliseconds;
                    var p = new PredictionData( res, ms );

                    // Clearing the start time before reporting shows this model as idle.
                    starttime = DateTime.MinValue;
                    ReportResult(p);
                }
                catch(Exception e)
                {
                    Logger.Warning(e, "Predict");
                }
            }
        }

        ModelPredictor[] models;
        PredictionData currentresult;
        readonly object resultlock = new object();
        int pending;
        Action<IEnumerable<(string label, float prob)>> reportresult;

        public void Predict(byte[] bytes, Action<IEnumerable<(string label, float prob)>> reportresult)
        {
            // Calling Predict before ReadModels has succeeded does nothing.
            if (models == null)
                return;

            try
            {
                this.reportresult = reportresult;

                // The shared result and counter are reset for each photo so that ReceiveResult
                // knows how many reports to wait for.
                currentresult = new PredictionData( new List<(string Name, float Acc)>(), 0);
                pending = models.Length;

                Logger.Trace("Debug");
                float[] bb;

                Logger.Trace("Convert");
                using (var bitmap = Android.Graphics.BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length))
                {
                    bb = convertBitmapToFloatArray(bitmap);
                }

                Logger.Trace("Predict");
                // Every predictor reads the same float buffer concurrently.
                Parallel.For(0, models.Length, (i) =>
                {
                   models[i].Predict(bb);
                });
            }
            catch(Exception e)
            {
                Logger.Warning(e, nameof(Predict));
            }
        }

        private  float[] convertBitmapToFloatArray(Bitmap bitmap)
        {
            // The input size must match the 1x227x227x3 shape fed to each model.
            int inputSize = 227;
            
            var intValues = new int[inputSize*inputSize];
            var floatValues = new float[inputSize * inputSize * 3];

            // The bitmap is scaled to 227x227 first, so a photo of any size fills the buffer exactly.
            using (var scaled = Bitmap.CreateScaledBitmap(bitmap, inputSize, inputSize, true))
                scaled.GetPixels(intValues, 0, inputSize, 0, 0, inputSize, inputSize);
            for (var i = 0; i < intValues.Length; ++i)
            {
                int val = intValues[i];
                // Android pixels are packed ARGB ints, so the low byte is blue, then green, then
                // red; alpha is dropped and values stay 0 to 255, e.g. 0xFF112233 gives 51, 34,
                // 17.
                floatValues[i * 3] = val & 0xff;
                floatValues[i * 3 + 1] = (val >> 8) & 0xff;
                floatValues[i * 3 + 2] = (val >> 16) & 0xff;
            }

            return floatValues;
        }

          void ReceiveResult(PredictionData result)
        {
            try
            {
                // The lock is needed because predictors report from parallel threads and all add
                // to the same result.
                lock (resultlock)
                    currentresult.Add(result);

                // Results are returned only once every model has reported for this photo.
                if (Interlocked.Decrement(ref pending) == 0)
                {

                    Logger.Trace("Return");

                    // Scores from every model are merged into one list and sorted with the highest
                    // score first.
                    reportresult(currentresult.Labels.OrderByDescending(l => l.Acc));
                }
            }
            catch(Exception e)
            {
                Logger.Warning(e, "ReceiveResult");
            }
        }
    }
}
