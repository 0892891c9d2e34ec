/*
 * Bridges the cross-platform RealtimeVisionView to the native Android camera view RTView. The
 * native view is created once, when the element is first attached. After that, each change of the
 * element's RequestNr asks RTView for a single preview frame, whose JPEG bytes go to the element's
 * ReportFrameCommand. A working flag allows at most one capture in flight: it is set before the
 * request and cleared by the frame callback or on failure. Disposal stops the camera before the
 * base renderer is disposed.
 */
using System.ComponentModel;
using FoodDetection.Droid.Renderers.RealtimeVisionView;
using FoodJournal.Framework.Logging;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(FoodDetection.Controls.RealtimeVisionView.RealtimeVisionView), typeof(FoodDetection.Controls.RealtimeVisionView.Android.Renderers.RealtimeVisionViewRenderer))]
namespace FoodDetection.Controls.RealtimeVisionView.Android.Renderers
{
    public class RealtimeVisionViewRenderer : ViewRenderer<RealtimeVisionView, RTView>
    {
        RTView view;
        /// <summary>
        /// True from the moment a capture is requested until its callback finishes; requests that
        /// arrive meanwhile are dropped.
        /// </summary>
        bool working;

        public RealtimeVisionViewRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        public RealtimeVisionViewRenderer() : base()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<RealtimeVisionView> e)
        {
            base.OnElementChanged(e);

            // Later element changes reuse the existing native view instead of opening a second
            // camera.
            if (Control == null)
            {
                view = new RTView(Context);
                SetNativeControl(view);
            }
        }

        /// <summary>
        /// Errors while stopping the camera or disposing are logged, not rethrown.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (view != null)
                    view.StopAndDispose();

                base.Dispose(disposing);
            }
            catch (System.Exception e)
            {
                Logger.Warning(e, "Dispose");
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == RealtimeVisionView.RequestNrProperty.PropertyName)
            {
                // Ignore if one frame is already running
                if (working)
                {
                    // Only every tenth dropped request is logged: RequestNr 20 is traced, while 21
                    // is dropped silently. Either way, nothing is captured.
                    if (Element.RequestNr % 10 == 0)
                    {
                        Logger.Trace($"{Element.RequestNr} ignoring RequestNr");
                        return;
                    }
                }
                else
                {
                    try
                    {
                        working = true;
                        Logger.Trace($"{Element.RequestNr} capture RequestNr");

                        var command = Element.ReportFrameCommand;

                        // Returns false when no camera or session is open, so the flag clears at
                        // once. Otherwise the callback's finally clears it, even when the frame is
                        // null or the command throws.
                        working = view.CapturePreviewFrame((frame) =>
                        {
                            try
                            {
                                if (frame != null)
                                    command.Execute(frame);
                            }
                            catch (System.Exception e1)
                            {
                                Logger.Warning(e1, "OnElementPropertyChanged");
                            }
                            finally
                            {
                                working = false;
                            }
                        });
                    }
                    catch (System.Exception e1)
                    {
                        Logger.Warning(e1, "OnElementPropertyChanged");
                        working = false;
                    }
                }
            }
        }
    }
}
