/*
 * Holds the live view's scanner, image taker, overlay and sharpness state, and drives the view
 * only through events that the view subscribes to. Streaming is switched by
 * LiveViewStreamingMessage, which is received only between PrepareToShow and PrepareToHide.
 * IsStreaming asks the view, so with no view attached StartStream proceeds and StopStream returns
 * early.
 */
using System;
using System.Windows;
using Mango.Serialization;
using CommunityToolkit.Mvvm.Messaging;
using Mango.WPFWidgets;
using System.Drawing.Imaging;
using Scanner.Hardware;
using Lego.Acquisition;
using Lego.Util;
using Mango.Data;
using FenteRia;
using Mango.Views;

namespace Lego.Widgets {
    public class LiveViewVM : BaseViewModel, IConditionalOpenClose {

		public event Action<bool> StartStopStreamEvent;
		public event Action<bool> ShowSaturationIndicationEvent;
		public event Action<bool, IOverlayRenderer<FieldVan>> ChangeOverlayEvent;
		public event Action<ILiveViewTaker<ushort[,]>> LiveViewTakerChangedEvent;
		public event Action<string> SaveLiveViewEvent;
		/// <summary>
		/// With several subscribers, only the last handler's return value reaches IsStreaming.
		/// </summary>
		public event Func<bool> GetIsStreamingEvent;
		public event Action<bool> StartStopSharpnessMeasurementEvent;

		public bool IsStreaming
		{
			get 
			{
				if(GetIsStreamingEvent == null)
				{
					return false;
				}

				return GetIsStreamingEvent();
			}
		}

		private ILegoSlideScanner m_scanner;

		public Boolean ShowStream
		{
			get { return m_showStream; }
			// Only StartStream and StopStream change it; SetProperty raises change notification.
			private set { SetProperty(ref m_showStream, value); }
		}
		private bool m_showStream = false;

		public Boolean ShowSharpness
		{
            get { return m_showSharpness; }
            set
            {
                m_showSharpness = value;
                // Fires on every set, even an unchanged value, and raises no property
                // notification.
                StartStopSharpnessMeasurementEvent?.Invoke(value);
            }
        }
		private bool m_showSharpness = false;

		/// <summary>
		/// Kept so that a view attached later can re-apply the overlay.
		/// </summary>
		public IOverlayRenderer<FieldVan> CurrentOverlay { get; private set; }

        public bool AbleToClose => true;

        public bool AbleToOpen => true;

        public LiveViewVM(ILegoSlideScanner scanner)
		{
			m_scanner = scanner;
		}

		public ILegoSlideScanner GetScanner()
		{
			return m_scanner;
		}

		public ILiveViewTaker<ushort[, ]> LiveViewTaker
		{
			get { return m_liveViewTaker; }
			set 
			{
				m_liveViewTaker = value;

				// The view swaps its taker immediately when subscribed.
				LiveViewTakerChangedEvent?.Invoke(m_liveViewTaker);
			}
		}
		private ILiveViewTaker<ushort[, ]> m_liveViewTaker;

		public Int32 Sharpness
		{
			get 
			{ 
				return m_sharpness; 
			}
			set
			{
				SetProperty(ref m_sharpness, value);
			}
		}

		private int m_sharpness;

		public bool UseRawScaling { get; set; }

		#region Public Methods

		public void PrepareToShow()
		{
			// Calls must alternate with PrepareToHide, since the messenger rejects a second
			// registration of the same recipient and message type.
			WeakReferenceMessenger.Default.Register<LiveViewStreamingMessage>(this, OnStartStopStreamingMessage);
		}

		public void PrepareToHide()
		{
			// The stream is stopped before unregistering so the scanner is left in
			// EImagingMode.im_Unknown when hidden.
			StopStream();

			WeakReferenceMessenger.Default.UnregisterAll(this);
		}

		public void ShowSaturationIndication(bool showSaturation)
		{
			ShowSaturationIndicationEvent?.Invoke(showSaturation);
		}

		public void AttachLiveOverlay(IOverlayRenderer<FieldVan> overlay)
		{
			CurrentOverlay = overlay;

			ChangeOverlayEvent?.Invoke(true, overlay);
		}

		public void RemoveLiveOverlay(IOverlayRenderer<FieldVan> overlay)
		{
            // Disposes the stored overlay, while the event carries the argument passed in.
            CurrentOverlay?.Dispose();
			CurrentOverlay = null;

			ChangeOverlayEvent?.Invoke(false, overlay);
		}

		public void SaveLiveView(string path)
		{
			SaveLiveViewEvent?.Invoke(path);
		}

		#endregion

		#region Private Methods

		private void StartStream()
		{
			if(IsStreaming)
			{
				return;
			}

			ShowStream = true;

			StartStopStreamEvent?.Invoke(true);

			// Sharpness measurement resumes with the stream when it is enabled.
			if(ShowSharpness)
			{
                StartStopSharpnessMeasurementEvent?.Invoke(true);
			}
		}

		private void StopStream()
		{
			if (!IsStreaming)
			{
				return;
			}

			if (ShowSharpness)
			{ 
				StartStopSharpnessMeasurementEvent?.Invoke(false);
            }

            // Sharpness is zeroed so a stale reading is not shown while stopped.
            Sharpness = 0;
            ShowStream = false;
			// The scanner is reset before the view is told to stop.
			m_scanner.SetupForImagingMode(EImagingMode.im_Unknown);
			StartStopStreamEvent?.Invoke(false);
		}

		#endregion

		#region Event handlers

		private void OnStartStopStreamingMessage(object recipient, LiveViewStreamingMessage msg)
		{
			if(msg.DoStream)
			{
				StartStream();
			}
			else
			{
				StopStream();
			}
		}

		#endregion
	}
}
