using FenteRia;
using Lego.Acquisition;
using Mango.Data;
using Mango.Views;
using System;
using System.Drawing;
using System.Windows.Forms;


namespace Lego.Widgets
{
    public class LegoLiveViewBase : UserControl, InstrumentWidgets.IImageStreamControl
    {
        public event Action<PointD> MoveStageRequestEvent;
        public event Action<int> SharpnessUpdateEvent;

        // Streaming
        protected Mango.Views.ViewSettings m_viewSettings;
        protected Scanner.Data.SharpnessCalculator m_sharpnessCalculator;
        protected System.Threading.EventWaitHandle m_streamLock;
        protected ILegoStream m_stream;
        private object m_streamCheckLock = new Object();
        private bool m_streamingLive = false;
        private bool m_drawStreamFrames = true;
        private Dralaren.Acquisition.StreamVan m_streamVan;

        /// <summary>
        /// Gets and sets the state of live streaming.
        /// </summary>
        public bool StreamLive
        {
            get
            {
                lock (m_streamCheckLock)
                {
                    return m_streamingLive;
                }
            }

            set
            {
                lock (m_streamCheckLock)
                {
                    if (value != m_streamingLive)
                    {
                        if (value)
                        {
                            // Start live streaming.
                            FenteRia.Log.TraceInformation("Starting live stream.");

                            this.ClearImage();
                            // Drains any signal left over from the last frame or stop, so the new
                            // stream starts with the handle unset.
                            this.ClearStreamSignal();

                            m_drawStreamFrames = true;
                            m_stream.SetupForAcquisition();
                            m_stream.Start();
                            FenteRia.Log.TraceInformation("Live stream has started.");
                        }
                        else
                        {
                            // Stop streaming
                            FenteRia.Log.TraceInformation("Stopping live stream.");

                            // Cleared before the stop request so frame draws already queued with
                            // BeginInvoke skip the display and the sharpness event.
                            m_drawStreamFrames = false;
                            m_stream.RequestStop();
                            // Signals the frame handle as DrawHandler does, so a wait on it cannot
                            // hold up the stop even when no further frame will be drawn.
                            m_streamLock.Set();
                            m_stream.WaitForStopComplete();
                            // Emptying the van after the stream has stopped makes the next start
                            // build a fresh cube at whatever frame size then arrives.
                            m_streamVan.Reset();
                            FenteRia.Log.TraceInformation("Live stream has stopped.");
                        }
                        // Recorded only after the start or stop calls return, so if one of them
                        // throws, the previous state is kept.
                        m_streamingLive = value;
                    }
                }
            }
        }

        /// <summary>
        /// Indicates whether an image is available. Overridden by derived views.
        /// </summary>
        protected virtual bool HaveImage
        {
            // While this returns false, DrawHandler never raises SharpnessUpdateEvent.
            get { return false; }
        }
        #region WinForms Controls

        private System.ComponentModel.IContainer components = null;
        protected Mango.Views.StreamView m_view;

        #endregion

        /// <summary>
        /// LiveView constructor.
        /// </summary>
        public LegoLiveViewBase()
        {
            InitializeComponent();
            this.InitializeLocal();
            // Replaces the selection controller set in InitializeComponent. Because it is virtual
            // and called from the constructor, an override runs before the derived constructor
            // body.
            this.InitializeController();
        }


        protected virtual void InitializeController()
        {
            LiveViewController liveController = new LiveViewController();
            liveController.CenterLiveViewEvent += OnCenterLiveViewEvent;
            m_view.Controller = liveController;
        }

        /// <summary>
        /// Initializes the widget.
        /// </summary>
        private void InitializeLocal()
        {
            this.m_streamLock = new System.Threading.AutoResetEvent(false);
            m_streamVan = new Dralaren.Acquisition.StreamVan();
            // create data entry
            m_view.DataEntry = new Norvevik.Data.FieldVanListEntry(m_streamVan);
            // Request that the window handle be created (if not already)
            IntPtr h = this.Handle;
        }

        /// <summary>
        /// Updates the image field to no image and clears the display.
        /// </summary>
        public void ClearImage()
        {
            // Remove previous data.
            m_streamVan.Reset();
            // Clear the display
            m_view.PictureBox.Image = null;
        }

        // Clear the signal indicating that the stream has ended.
        private void ClearStreamSignal()
        {
            // A zero timeout never blocks. Each successful wait on the auto-reset event consumes
            // the signal, so the loop ends once it is unset.
            while (m_streamLock.WaitOne(0))
            {
                System.Threading.Thread.Sleep(0);
            }
        }

        /// <summary>
        /// Builds the cube only for the first frame after a reset, then queues the draw on the UI
        /// thread without waiting. BeginInvoke needs the window handle, which InitializeLocal
        /// forces into existence.
        /// </summary>
        protected void ServiceFrameUpdate(Size imSize, Action updateStreamCubeFunc)
        {
            if (!m_streamVan.HasImageData)
            {
                // first time we are creating the image cube; create the cube with the specialized
                // function.

                var streamCube = CreateStreamCube(imSize);
                m_streamVan.AddCartSilently(new Mango.Data.DataCart(streamCube));
            }
            // call the provided function to update the stream cube
            updateStreamCubeFunc();
            // Call the display handler without waiting for completion.
            // this means call method DrawHandler
            this.BeginInvoke(new MethodInvoker(() => DrawHandler()));
        }

        /// <summary>
        /// Creates the cube that holds the streamed image. Overridden by derived views.
        /// </summary>
        protected virtual ICube CreateStreamCube(Size imSize)
        {
            return null;
        }

        /// <summary>
        /// Handles a request to center the live view. Overridden by derived views.
        /// </summary>
        protected virtual void OnCenterLiveViewEvent(Point imageDistance)
        {
        }

        private void DrawHandler()
        {
            if (m_drawStreamFrames)
            {
                m_view.UpdateImage(m_streamVan);
                if (SharpnessUpdateEvent != null && this.HaveImage)
                {
                    SharpnessUpdateEvent(this.GetSharpness());
                }
            }

            // Set whether or not the frame was drawn, marking each queued frame as handled.
            m_streamLock.Set();
        }

        /// <summary>
        /// Calculates the sharpness for the raw camera image.
        /// Can return -1 if unable to calculate.
        /// </summary>
        protected virtual int GetSharpness()
        {
            return -1;
        }

        protected void FireStageRequestEvent(PointD stageTravel)
        {
            if (this.MoveStageRequestEvent != null)
            {
                this.MoveStageRequestEvent(stageTravel);
            }
        }

        /// <summary>
        /// Release managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">Indicates safe, managed disposal.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method creates all the widget's components and
        /// sets all their properties.
        /// </summary>
        private void InitializeComponent()
        {
            Mango.Views.SelectionController selectionController1 = new Mango.Views.SelectionController();
            Mango.Views.DisplaySpace displaySpace1 = new Mango.Views.DisplaySpace();
            this.m_view = new Mango.Views.StreamView();
            this.SuspendLayout();
            // 
            // m_view
            // 
            this.m_view.Controller = selectionController1;
            this.m_view.DataEntry = null;
            this.m_view.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_view.LinkedViews = null;
            this.m_view.Location = new System.Drawing.Point(0, 0);
            this.m_view.Margin = new System.Windows.Forms.Padding(2);
            this.m_view.Name = "m_view";
            this.m_view.SelectionManager = null;
            this.m_view.Size = new System.Drawing.Size(400, 300);
            displaySpace1.DisplayRectangle = new System.Drawing.Rectangle(0, 0, 397, 297);
            displaySpace1.ViewRectangle = new System.Drawing.Rectangle(0, 0, 0, 0);
            displaySpace1.WorldRectangle = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.m_view.Space = displaySpace1;
            this.m_view.TabIndex = 0;
            this.m_view.TabStop = false;
            // 
            // LegoLiveViewBase
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.m_view);
            this.Name = "LegoLiveViewBase";
            this.Size = new System.Drawing.Size(215, 229);
            this.ResumeLayout(false);
        }
    }
}
