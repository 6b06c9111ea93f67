/*
 * Embeds a WinForms live image view inside this WPF control and keeps it in step with the
 * LiveViewVM set as DataContext. When a view model is assigned, the previous one is first detached
 * by calling the handler again with a null new value. Then a new mono view is created, subscribed
 * to the model's events, wrapped in a panel in the host, and set to the model's current stream,
 * sharpness and overlay state. The model drives the view through its events, and the view reports
 * sharpness back through Vm.Sharpness.
 */
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using Mango.Views;
using Mango.Serialization;
using System.Windows.Forms.Integration;
using Mango.Data;

namespace Lego.Widgets 
{
	/// <summary>
	/// Interaction logic for LiveViewControl.xaml
	/// </summary>
	public partial class LiveViewControl : BaseControl
	{
		/// <summary>
		/// Created once per control; only its Child is swapped as view models come and go.
		/// </summary>
		private WindowsFormsHost m_host = new WindowsFormsHost();
		/// <summary>
		/// Null until a view model is assigned and reset to null on teardown; the handlers that do
		/// not check it assume a model is attached.
		/// </summary>
		private LegoLiveMonoView m_monoLiveView;

		private LiveViewVM Vm => DataContext as LiveViewVM;

		public LiveViewControl()
		{
			InitializeComponent();

			m_contentControl.Content = m_host;

			DataContextChanged += OnDataContextChanged;
		}

		#region Mano Widget Control

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != null)
			{
				if (e.OldValue is LiveViewVM)
				{
					// Re-entering with a null new value runs the else branch, which unhooks the
					// old model and disposes its panel before the new view is built.
					OnDataContextChanged(sender, new DependencyPropertyChangedEventArgs(e.Property, e.OldValue, null));
				}

				m_monoLiveView = new LegoLiveMonoView(Vm.GetScanner(), Vm.LiveViewTaker, EImagingMode.im_Unknown, Vm.UseRawScaling, 1.8f);

				// Live view events
				LiveViewVM vm = (LiveViewVM)DataContext;
				vm.StartStopStreamEvent += OnStartStopStreamEvent;
				vm.ShowSaturationIndicationEvent += OnShowSaturationEvent;
				vm.ChangeOverlayEvent += OnChangeOverlay;
				vm.LiveViewTakerChangedEvent += OnLiveViewTakerChangedEvent;
				vm.SaveLiveViewEvent += OnSaveLiveViewEvent;
				vm.GetIsStreamingEvent += OnGetIsStreamingEvent;
				vm.StartStopSharpnessMeasurementEvent += OnSubscribeToSharpnessUpdate;

				// Must follow the assignment above, because MakeLiveViewControl reads
				// m_monoLiveView.
				MakeLiveViewControl();


				// first time control is intialized it won't get any events from the viewmodel
				// so need to setup view manually
				OnStartStopStreamEvent(vm.ShowStream);

				// Each true call adds one sharpness subscription, and each false call removes one.
				OnSubscribeToSharpnessUpdate(vm.ShowSharpness);

				if (vm.CurrentOverlay != null)
				{
					OnChangeOverlay(true, vm.CurrentOverlay);
				}
			}
			else
			{
				// View Model was replaced remove handlers from old one
				LiveViewVM oldVm = e.OldValue as LiveViewVM;
				oldVm.StartStopStreamEvent -= OnStartStopStreamEvent;
				oldVm.ShowSaturationIndicationEvent -= OnShowSaturationEvent;
				oldVm.ChangeOverlayEvent -= OnChangeOverlay;
				oldVm.LiveViewTakerChangedEvent -= OnLiveViewTakerChangedEvent;
				oldVm.SaveLiveViewEvent -= OnSaveLiveViewEvent;
				oldVm.GetIsStreamingEvent -= OnGetIsStreamingEvent;
				oldVm.StartStopSharpnessMeasurementEvent -= OnSubscribeToSharpnessUpdate;

				if (m_monoLiveView != null)
				{
					m_monoLiveView.SharpnessUpdateEvent -= OnMonoLiveViewSharpnessUpdate;
					m_monoLiveView.StreamLive = false;
					// The child is detached from the host before it is disposed, so the host never
					// holds a disposed control.
					System.Windows.Forms.Control oldPanel = m_host.Child;
					m_host.Child = null;
					oldPanel?.Dispose();
					m_monoLiveView = null;
				}
			}
		}

		private void OnSubscribeToSharpnessUpdate(bool subscribe)
		{
			if (subscribe)
			{
				m_monoLiveView.SharpnessUpdateEvent += OnMonoLiveViewSharpnessUpdate;
			}
			else
			{
				m_monoLiveView.SharpnessUpdateEvent -= OnMonoLiveViewSharpnessUpdate;
			}
		}

		/// <summary>
		/// Goes through the model's SetProperty, so bound UI is notified.
		/// </summary>
		private void OnMonoLiveViewSharpnessUpdate(int sharpness)
		{
			Vm.Sharpness = sharpness;
		}

		private void OnSaveLiveViewEvent(string savePath)
		{
			// Saves from the host's child, which is the wrapping panel rather than the mono view
			// itself.
			Lego.Util.LegoUtil.SaveLiveView(m_host.Child, savePath);
		}

		private void OnStartStopStreamEvent(bool start)
		{
			// The null check lets the model stop streaming after teardown without failing.
			if (m_monoLiveView != null)
			{
				m_monoLiveView.StreamLive = start;
			}
		}

		/// <summary>
		/// Supplies the value behind LiveViewVM.IsStreaming.
		/// </summary>
		private bool OnGetIsStreamingEvent()
		{
			return m_monoLiveView.StreamLive;
		}

		private void OnLiveViewTakerChangedEvent(Scanner.Hardware.ILiveViewTaker<ushort[,]> taker)
		{
			m_monoLiveView.LegoLiveViewTaker = taker;
		}

		private void OnChangeOverlay(bool add, IOverlayRenderer<FieldVan> overlay)
		{
			if (add)
			{
				m_monoLiveView.AttachLiveOverlay(overlay);
			}
			else
			{
				m_monoLiveView.RemoveLiveOverlay(overlay);
			}
		}

		private void OnShowSaturationEvent(bool showSaturation)
		{
			if (m_monoLiveView != null && m_monoLiveView.MonoImageViewSettings != null)
			{
				// The indication on gives red, and off gives white.
				Color satColor = showSaturation ? Color.Red : Color.White;
				m_monoLiveView.MonoImageViewSettings.SaturationColor = satColor;
			}
		}

		private void MakeLiveViewControl()
		{
			LegoLiveMonoView monoLiveView = m_monoLiveView;
			// Fills the panel, so the view resizes with the hosted area.
			monoLiveView.Dock = System.Windows.Forms.DockStyle.Fill;
			System.Windows.Forms.Panel panel = new System.Windows.Forms.Panel();
			panel.Controls.Add(monoLiveView);
			m_host.Child = panel;
			panel.Controls.SetChildIndex(monoLiveView, 1);
		}

		#endregion
	}
}
