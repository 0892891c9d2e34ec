using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using FoodJournal.Droid;
using FoodJournal.Framework.Logging;
using Java.Lang;
using Java.Nio;
using Java.Util;
using Java.Util.Concurrent;

namespace FoodDetection.Droid.Renderers.RealtimeVisionView
{
    /// <summary>
    /// View containing a TextureView which shows a live camera feed.
    /// </summary>
    public class RTView : FrameLayout, TextureView.ISurfaceTextureListener
    {
        private readonly Context context;
        private FixedAspectTextureView previewTextureView;
        private SurfaceOrientation deviceOrientation;

        // Camera variables
        private CameraManager cameraManager;
        public CameraDevice cameraDevice;
        private CameraCaptureSession captureSession;
        /// <summary>
        /// Set while an open is in progress. Cleared by the open, disconnect and error callbacks,
        /// or when no camera is found.
        /// </summary>
        public bool OpeningCamera { get; set; }
        public bool IsAvailable { get; set; }
        public bool IsBusy
        {
            get
            {
                return OpeningCamera;
            }
        }

        private Size previewBufferSize;
        private ImageReader singleFrameReader;
        private ImageReader stillImageReader;

        /// <summary>
        /// Side length in pixels of the square frame passed on for recognition.
        /// </summary>
        private const int previewFrameTargetSize = 227;

        /// <summary>
        /// One permit, so concurrent StopAndDispose calls release resources one at a time.
        /// </summary>
        public Java.Util.Concurrent.Semaphore mCameraOpenCloseLock = new Java.Util.Concurrent.Semaphore(1);

        #region Thread methods

        private HandlerThread backgroundThread;
        public Handler backHandler;

        /// <summary>
        /// Returns a existing or creates a new Background thread
        /// </summary>
        /// <returns></returns>
        private Handler GetBackgroundThread()
        {
            // Created lazily and shared by the camera callbacks and frame processing until
            // StopBackgroundThread clears it; the next call then starts a fresh thread.
            if (backHandler == null)
            {
                backgroundThread = new HandlerThread("CameraBackground");
                backgroundThread.Start();
                backHandler = new Handler(backgroundThread.Looper);
            }

            return backHandler;
        }

        /// <summary>
        /// Closes to background thread
        /// </summary>
        private void StopBackgroundThread()
        {
            try
            {
                // QuitSafely lets messages already due run before the looper ends.
                backgroundThread?.QuitSafely();
                backgroundThread = null;
                backHandler = null;
            }
            catch (Java.Lang.InterruptedException e)
            {
                Logger.Warning(e, "StopBackgroundThread");
            }
        }

        #endregion

        private const int previewTargetWidth = 640;
        private const int previewTargetHeight = 400;

        /// <summary>
        /// Initializes a new instance of the <see cref="RTView"/> class.
        /// </summary>
        /// <param name="context">Context.</param>
        public RTView(Context context) : base(context)
        {
            this.context = context;

            // These hooks are static, so only the most recently constructed view receives pause
            // and resume.
            MainActivity.OnPauseCameraAction = OnAppPause;
            MainActivity.OnResumeCameraAction = OnAppResume;

            // Fill the complete screen with a black bar
            SetBackgroundColor(Color.Black);

            // Add a textureView to render the "live" camera preview cached by the surfaceview
            previewTextureView = new FixedAspectTextureView(context);
            AddView(previewTextureView);
            previewTextureView.SurfaceTextureListener = this;

            // Open camera and fire up for the first time
            Task.Run(() =>
            {
                // Opened off the UI thread. The preview starts only once the camera is open and
                // the texture is available, whichever happens second.
                OpenCamera();
            });
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Do not listen on app pause and resume events after element was unmounted

            MainActivity.OnPauseCameraAction = null;
            MainActivity.OnResumeCameraAction = null;

            StopAndDispose();
        }

        /// <summary>
        /// Called when the parent Control (physically) leaves the screen
        /// </summary>
        public void OnAppPause()
        {
            // Releases the camera before quitting the thread its callbacks run on.
            StopAndDispose();
            StopBackgroundThread();
        }

        /// <summary>
        /// Called when the parent Control (physically) enters the screen
        /// </summary>
        public void OnAppResume()
        {
            // Reopened only when the texture is still available; otherwise this call opens
            // nothing.
            if (previewTextureView.IsAvailable)
                OpenCamera();
        }

        /// <summary>
        /// Opens the first suitable camera, chooses the preview size and creates the frame reader.
        /// </summary>
        public void OpenCamera()
        {
            // Guards against a second open while one is pending; IsBusy only reflects
            // OpeningCamera.
            if (IsBusy)
                return;

            OpeningCamera = true;

            cameraManager = (CameraManager)context.GetSystemService(Context.CameraService);

            try
            {
                string cameraId = null;

                StreamConfigurationMap map = null;

                // Get the first device that faces backwards - we don't want the selfie cam!
                foreach (var id in cameraManager.GetCameraIdList())
                {
                    CameraCharacteristics characteristics = cameraManager.GetCameraCharacteristics(id);

                    Integer facing = (Integer)characteristics.Get(CameraCharacteristics.LensFacing);
                    // Anything not front-facing qualifies, including a camera that reports no
                    // facing. The first in id order with a stream configuration map wins.
                    if (facing == null || facing != (Integer.ValueOf((int)LensFacing.Front)))
                    {
                        map = (StreamConfigurationMap)characteristics.Get(CameraCharacteristics.ScalerStreamConfigurationMap);

                        if (map != null)
                        {
                            // We found a valid camera, break the loop now
                            cameraId = id;
                            break;
                        }
                    }
                }

                // Flags are cleared so IsBusy does not block a later open.
                if (cameraId == null)
                {
                    OpeningCamera = false;
                    IsAvailable = false;
                    return;
                }

                Android.Util.Size[] pixelSizes = map.GetOutputSizes(Java.Lang.Class.FromType(typeof(SurfaceTexture)));
                Android.Util.Size screenSize = new Android.Util.Size(previewTargetWidth, previewTargetHeight);

                // Both minimum dimensions are 640 here, so only outputs at least 640×640 count as
                // big enough. The max and aspect arguments do not change the result.
                previewBufferSize = ChooseOptimalSize(pixelSizes, previewTargetWidth, previewTargetWidth, previewTargetWidth, previewTargetHeight, screenSize);

                // Create a frame reader here
                singleFrameReader = ImageReader.NewInstance(previewBufferSize.Width, previewBufferSize.Height, ImageFormatType.Jpeg, 2);

                // Open the selected camera, OnOpened will be called afterwards
                cameraManager.OpenCamera(cameraId, new CameraStateListener()
                {
                    OnOpenedAction = (camera) =>
                    {
                        // Runs on the background thread. If the texture is not yet available,
                        // StartPreview returns early and OnSurfaceTextureAvailable starts the
                        // preview instead.
                        cameraDevice = camera;
                        StartPreview();
                        OpeningCamera = false;
                        IsAvailable = true;
                    },

                    OnDisconnectedAction = (camera) =>
                    {
                        // The device is closed and forgotten, so later calls see no camera and a
                        // new OpenCamera is not blocked.
                        camera.Close();
                        cameraDevice = null;
                        OpeningCamera = false;
                        IsAvailable = false;
                    },

                    OnErrorAction = (camera, error) =>
                    {
                        Logger.Warning(new System.Exception("Opening camera failed: "+error), "OpenCamera");
                        camera.Close();
                        cameraDevice = null;
                        OpeningCamera = false;
                        IsAvailable = false;
                    }
                }, GetBackgroundThread());
            }
            catch (System.Exception e)
            {
                Logger.Warning(e, "OpenCamera");
                OpeningCamera = false;
                IsAvailable = false;
            }
        }

        /// <summary>
        /// A listener for camera state changes
        /// </summary>
        public class CameraStateListener : CameraDevice.StateCallback
        {
            public Action<CameraDevice> OnOpenedAction;
            public Action<CameraDevice> OnDisconnectedAction;
            public Action<CameraDevice, CameraError> OnErrorAction;

            public override void OnOpened(CameraDevice camera)
            {
                OnOpenedAction.Invoke(camera);
            }
            public override void OnDisconnected(CameraDevice camera)
            {
                OnDisconnectedAction.Invoke(camera);
            }
            public override void OnError(CameraDevice camera, CameraError error)
            {
                OnErrorAction.Invoke(camera, error);
            }
        }

        /// <summary>
        /// A listener for camera capture states
        /// </summary>
        public class CameraCaptureStateListener : CameraCaptureSession.StateCallback
        {
            public Action<CameraCaptureSession> OnConfigureFailedAction;
            public Action<CameraCaptureSession> OnConfiguredAction;
            
            public override void OnConfigureFailed(CameraCaptureSession session)
            {
                OnConfigureFailedAction?.Invoke(session);
            }

            public override void OnConfigured(CameraCaptureSession session)
            {
                OnConfiguredAction?.Invoke(session);
            }
        }

        /// <summary>
        /// Method is called when the TextureView is available. This does not mean that the camera is opened!
        /// </summary>
        /// <param name="surfaceTexture">Surface texture.</param>
        /// <param name="w">The width.</param>
        /// <param name="h">The height.</param>
        public void OnSurfaceTextureAvailable(SurfaceTexture surfaceTexture, int w, int h)
        {
            try
            {
                // Both calls return early until the camera has chosen a preview size.
                ConfigurePreviewBufferToPreviewSurfaceTransform(w, h);
                StartPreview();
            }
            catch (System.Exception e)
            {
                Logger.Warning(e, "OnSurfaceTextureAvailable");
            }
        }

        /// <summary>
        /// Called when the surface is destroyed
        /// </summary>
        /// <param name="surfaceTexture">Surface Texture.</param>
        public bool OnSurfaceTextureDestroyed(SurfaceTexture surfaceTexture)
        {
            try
            {
                // The session stays open. Returning true tells the TextureView to release the
                // SurfaceTexture itself.
                captureSession?.StopRepeating();
            }
            catch (System.Exception e)
            {
                Logger.Warning(e, "OnSurfaceTextureDestroyed");
            }
            return true;
        }

        /// <summary>
        /// Called when the surface size changes
        /// </summary>
        /// <param name="surfaceTexture">Surface Texture.</param>
        /// <param name="width">New width.</param>
        /// <param name="height">New height.</param>
        public void OnSurfaceTextureSizeChanged(SurfaceTexture surfaceTexture, int width, int height)
        {
            try
            {
                ConfigurePreviewBufferToPreviewSurfaceTransform(width, height);
                StartPreview();
            }
            catch (System.Exception e)
            {
                Logger.Warning(e, "OnSurfaceTextureSizeChanged");
            }
        }

        /// <summary>
        /// Automatically called when ever the surface texture updates
        /// </summary>
        /// <param name="surface"></param>
        public void OnSurfaceTextureUpdated(SurfaceTexture surface)
        {
        }

        /// <summary>
        /// Configures the necessary <see cref="Android.Graphics.Matrix"/> transformation to `textureView`.
        /// This method should be called after the camera preview size is determined
        /// and also the size of `textureView` is fixed.
        /// </summary>
        /// <param name="viewWidth">The width of `textureView`</param>
        /// <param name="viewHeight">The height of `textureView`</param>
        public void ConfigurePreviewBufferToPreviewSurfaceTransform(int viewWidth, int viewHeight)
        {
            // Nothing to map until the texture exists and a preview size has been chosen.
            if ((previewTextureView.SurfaceTexture == null) || (previewBufferSize == null) || (context == null))
            {
                return;
            }

            IWindowManager windowsManager = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            // Cached here and later handed to each frame capture to rotate the cropped frame.
            deviceOrientation = windowsManager.DefaultDisplay.Rotation;

            // Calculates the relative size of the TextureView to the PreviewBuffer size
            var matrix = new Matrix();
            var viewRect = new RectF(0, 0, viewWidth, viewHeight);
            var bufferRect = new RectF(0, 0, previewBufferSize.Height, previewBufferSize.Width);

            float centerX = viewRect.CenterX();
            float centerY = viewRect.CenterY();

            // Portrait rotations keep the identity matrix; only landscape needs the buffer mapped
            // and turned.
            if (deviceOrientation == SurfaceOrientation.Rotation90 || deviceOrientation == SurfaceOrientation.Rotation270)
            {
                bufferRect.Offset(centerX - bufferRect.CenterX(), centerY - bufferRect.CenterY());

                matrix.SetRectToRect(viewRect, bufferRect, Matrix.ScaleToFit.Fill);

                // Scale view to be able to fit preview buffer
                float scale = System.Math.Max((float)viewHeight / previewBufferSize.Height, (float)viewWidth / previewBufferSize.Width);
                matrix.PostScale(scale, scale, centerX, centerY);

                // Rotate
                matrix.PostRotate(90 * ((int)deviceOrientation - 2), centerX, centerY);
            }

            previewTextureView.SetTransform(matrix);
        }

        /// <summary>
        /// Starts the camera preview.
        /// </summary>
        public void StartPreview()
        {
            if ((cameraDevice == null) || (!previewTextureView.IsAvailable) || (previewBufferSize == null))
            {
                return;
            }

            try
            {
                SurfaceTexture texture = previewTextureView.SurfaceTexture;
                // The default buffer size must be set before the Surface is made, so the stream
                // uses the chosen size.
                texture.SetDefaultBufferSize(previewBufferSize.Width, previewBufferSize.Height);
                Surface surface = new Surface(texture);

                // Both surfaces must be session outputs: the repeating request targets the
                // preview, and single captures target the reader. singleFrameReader is created in
                // OpenCamera before the device opens.
                cameraDevice.CreateCaptureSession(new List<Surface> { surface, singleFrameReader.Surface }, new CameraCaptureStateListener()
                {
                    OnConfigureFailedAction = (session) =>
                    {
                        Logger.Warning(new System.Exception("CreateCaptureSession Failed"), "StartPreview");
                    },
                    OnConfiguredAction = (session) =>
                    {
                        // Kept even if the guard below returns, so StopAndDispose can still close
                        // it.
                        captureSession = session;

                        if (cameraDevice == null || captureSession == null)
                            return;

                        try
                        {
                            // Auto focus should be continuous for camera preview.
                            CaptureRequest.Builder previewRequestBuilder = cameraDevice.CreateCaptureRequest(CameraTemplate.Preview);
                            previewRequestBuilder.Set(CaptureRequest.ControlAfMode, (int)ControlAFMode.ContinuousPicture);

                            // Finally, we start displaying the camera preview.
                            previewRequestBuilder.AddTarget(surface);

                            // Start the capture session, which will provide us with images to display on the Surface
                            captureSession.SetRepeatingRequest(previewRequestBuilder.Build(), null, GetBackgroundThread());
                        }
                        catch (CameraAccessException e)
                        {
                            Logger.Warning(e, "StartPreview");
                        }
                        catch (IllegalStateException e)
                        {
                            Logger.Warning(e, "StartPreview");
                        }
                    },
                }, null);
            }
            catch (Java.Lang.Exception e)
            {
                Logger.Warning(e, "StartPreview");
            }
        }

        /// <summary>
        /// Chooses the optmal preview size for the given selection and configuration
        /// </summary>
        /// <returns>The optimal preview size.</returns>
        /// <param name="choices">Choices.</param>
        /// <param name="textureViewWidth">Texture view width.</param>
        /// <param name="textureViewHeight">Texture view height.</param>
        /// <param name="maxWidth">Max width.</param>
        /// <param name="maxHeight">Max height.</param>
        /// <param name="aspectRatio">Aspect ratio.</param>
        private static Android.Util.Size ChooseOptimalSize(Android.Util.Size[] choices,
            int textureViewWidth, int textureViewHeight, int maxWidth, int maxHeight, Android.Util.Size aspectRatio)
        {

            // Collect the supported resolutions that are at least as big as the preview Surface
            var bigEnough = new List<Android.Util.Size>();

            // Collect the supported resolutions that are smaller than the preview Surface
            var notBigEnough = new List<Android.Util.Size>();

            int w = aspectRatio.Width;
            int h = aspectRatio.Height;

            for (int i = 0; i < choices.Length; i++)
            {
                Android.Util.Size option = choices[i];
                // Both sides must reach the minimum; one short side puts a size in the fallback
                // list.
                if (option.Width >= textureViewWidth && option.Height >= textureViewHeight)
                {
                    bigEnough.Add(option);
                }
                else
                {
                    notBigEnough.Add(option);
                }
            }

            if (bigEnough.Count > 0)
            {
                // Smallest area among the big-enough sizes; otherwise the largest of the rest.
                return (Android.Util.Size)Java.Util.Collections.Min(bigEnough, new CompareSizesByArea());
            }
            else if (notBigEnough.Count > 0)
            {
                return (Android.Util.Size)Java.Util.Collections.Max(notBigEnough, new CompareSizesByArea());
            }
            else
            {
                Logger.Warning(new System.Exception("Couldn't find any suitable preview size"), "ChooseOptimalSize");
                // With an empty array this throws, and OpenCamera's catch logs it.
                return choices[0];
            }
        }

        /// <summary>
        /// Compares two Sizes based on their areas.
        /// </summary>
        public class CompareSizesByArea : Java.Lang.Object, IComparator
        {
            public int Compare(Java.Lang.Object lhs, Java.Lang.Object rhs)
            {
                // We cast here to ensure the multiplications won't overflow
                var lhsSize = (Android.Util.Size)lhs;
                var rhsSize = (Android.Util.Size)rhs;
                return Long.Signum((long)lhsSize.Width * lhsSize.Height - (long)rhsSize.Width * rhsSize.Height);
            }
        }

        /// <summary>
        /// Stops the camera, free all resources
        /// </summary>
        public void StopAndDispose()
        {
            try
            {
                // Blocks until the permit is free; the finally gives it back.
                mCameraOpenCloseLock.Acquire();

                if (captureSession != null)
                {
                    // Each field is nulled after closing, so a repeated call skips it.
                    captureSession.Close();
                    captureSession = null;
                }

                if (cameraDevice != null)
                {
                    cameraDevice.Close();
                    cameraDevice = null;
                }

                if (singleFrameReader != null)
                {
                    singleFrameReader.Close();
                    singleFrameReader = null;
                }

                if (stillImageReader != null)
                {
                    stillImageReader.Close();
                    stillImageReader = null;
                }
            }
            catch (Java.Lang.InterruptedException e)
            {
                throw new Java.Lang.RuntimeException(
                    "Interrupted while trying to lock camera closing.", e);
            }
            finally
            {
                mCameraOpenCloseLock.Release();
            }
        }

        /// <summary>
        /// Listens to OnImageAvailable in order to read out the current Frame
        /// </summary>
        public class SingleFrameListener : Java.Lang.Object, ImageReader.IOnImageAvailableListener, Java.Lang.IRunnable
        {
            public Handler BackgroundHandler;
            public ImageView imageView;
            public SurfaceOrientation deviceOrientation;
            public Action<byte[]> PreviewFrameAction;

            private ImageReader reader;

            public SingleFrameListener(Handler backgroundHandler, ImageView imageView, SurfaceOrientation deviceOrientation, Action<byte[]> PreviewFrameAction)
            {
                BackgroundHandler = backgroundHandler;
                this.imageView = imageView;
                this.deviceOrientation = deviceOrientation;
                this.PreviewFrameAction = PreviewFrameAction;
            }

            /// <summary>
            /// Receives one JPEG from singleFrameReader. The image is cropped square, scaled to
            /// previewFrameTargetSize and rotated, then the JPEG bytes go to PreviewFrameAction.
            /// </summary>
            public void OnImageAvailable(ImageReader reader)
            {
                try
                {
                    // Check if currently another frame is processed
                    if (this.reader != null)
                        throw new System.Exception("Received more than one ready images");

                    // post the current reader for processing
                    this.reader = reader;
                    // Processing runs later on the handler thread. reader stays set until Run's
                    // finally clears it, so a second image arriving meanwhile is rejected.
                    BackgroundHandler.Post(this);
                }
                catch (System.Exception e)
                {
                    Logger.Warning(e, "OnImageAvailable");
                }
            }

            /// <summary>
            /// Called by the BackgroundHandler once the current frame is to be processed
            /// </summary>
            public void Run()
            {
                Image image = null;

                try
                {
                    // Acquire the latest image
                    image = reader.AcquireLatestImage();
                    // A JPEG image has a single plane holding the compressed bytes.
                    ByteBuffer buffer = image.GetPlanes()[0].Buffer;
                    // Capacity is used as the length, so the array covers the whole buffer.
                    byte[] bytes = new byte[buffer.Capacity()];
                    buffer.Get(bytes);

                    Bitmap sampleFrame;

                    using (Bitmap bm = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length))
                    {
                        Matrix m = new Matrix();

                        // Read out the least significant value
                        var squareLength = (bm.Width < bm.Height) ? bm.Width : bm.Height;

                        // We need 227px sq, scale the Matrix accordingly
                        var scaleFactor = (float)previewFrameTargetSize / squareLength;
                        // Example: a 640×480 frame gives squareLength 480 and a scale of 227/480 ≈
                        // 0.473, so the crop comes out 227 pixels square.
                        m.PostScale(scaleFactor, scaleFactor);

                        // Rotate to the catched rotation
                        var rotationDegrees = 0;
                        // Rotation90 maps to 360, a full turn that leaves the frame as it is. An
                        // unlisted value leaves 0.
                        switch (deviceOrientation)
                        {
                            case SurfaceOrientation.Rotation0:
                                rotationDegrees = 90;
                                break;
                            case SurfaceOrientation.Rotation90:
                                rotationDegrees = 360;
                                break;
                            case SurfaceOrientation.Rotation180:
                                rotationDegrees = -90;
                                break;
                            case SurfaceOrientation.Rotation270:
                                rotationDegrees = 180;
                                break;
                        }

                        // The square is taken from the top-left corner, not the centre, and the
                        // matrix scales and rotates it in one pass.
                        m.PostRotate(rotationDegrees);

                        // Create the square bitmat from the bytes
                        sampleFrame = Bitmap.CreateBitmap(bm, 0, 0, squareLength, squareLength, m, true);
                    }


                    bytes = null;

                    using (sampleFrame)
                    using (MemoryStream outStream = new MemoryStream())
                    {
                        // ToArray still works after Close, since a MemoryStream keeps its buffer.
                        sampleFrame.Compress(Bitmap.CompressFormat.Jpeg, 100, outStream);
                        outStream.Close();
                        bytes = outStream.ToArray();
                    }


                    // No image data -> cancel
                    if (bytes == null)
                    {
                        Logger.Trace("something went wrong acquiring sample image");
                    }
                    else
                    {
                        Logger.Trace($"Returning {bytes.Length} bytes preview frame");
                        // Runs on the handler thread, not the UI thread.
                        PreviewFrameAction(bytes);
                    }
                }
                catch (System.Exception e)
                {
                    Logger.Warning(e, "Run");
                }
                finally
                {
                    try
                    {
                        if (image != null)
                            image.Close();
                    }
                    catch (System.Exception e1)
                    {
                        Logger.Warning(e1, "Run");
                    }

                    // Cleared even after a failure, so the next image is accepted.
                    reader = null;
                }

            }
        }

        /// <summary>
        /// Returns true only when a single capture was submitted; the action then runs later on the
        /// handler thread. Each call replaces the reader's listener, and the frame is rotated by
        /// the orientation cached at the last transform.
        /// </summary>
        public bool CapturePreviewFrame(Action<byte[]> FrameAction)
        {
            if ((cameraDevice == null) || (captureSession == null))
            {
                return false;
            }

            try
            {
                // Request a single frame into the frame reader
                CaptureRequest.Builder ReadOutRequestBuilder = cameraDevice.CreateCaptureRequest(CameraTemplate.Preview);
                ReadOutRequestBuilder.AddTarget(singleFrameReader.Surface);

                // Now, register the image listener to receive the frame
                var imageListener = new SingleFrameListener(GetBackgroundThread(), null, deviceOrientation, FrameAction);
                // Registered before the capture, so the frame cannot arrive without a listener.
                singleFrameReader.SetOnImageAvailableListener(imageListener, GetBackgroundThread());

                // Finally, we capture the frame.
                captureSession.Capture(ReadOutRequestBuilder.Build(), null, GetBackgroundThread());
            }
            catch (System.Exception e)
            {
                Logger.Warning(e, "CapturePreviewFrame");
                return false;
            }

            return true;
        }
    }
}
