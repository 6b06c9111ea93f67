/*
 * Pairs a TrackBar with fixed positions 0–100 and a numeric box, so that a decimal value between
 * Minimum and Maximum can be picked either by sliding or by typing. Setting Minimum or Maximum
 * recomputes a step size that maps each slider position to a value. A slider move or a validated
 * typed entry updates the other control, then raises ValueChangedEvent once for each distinct
 * value. When the range is empty or inverted, the control disables itself and shows the
 * invalid-range label in place of the bound labels.
 */
using FenteRia;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Mango.Widgets
{

	public class LabeledSlider : UserControl, SuppressEventsClient {
		public delegate void ValueChangedEventHandler(object sender, decimal value);

		public LabeledSlider()
		{
			InitializeComponent();

			// This runs before TickCount can be set, so the default of 10 applies and gives a tick
			// every 10 of the 100 slider positions.
			trackBar.TickFrequency = 100 / tickCount;
			trackBar.ValueChanged += delegate {
				// Skips the mirror update while SuppressEvents is set; the other paths that move a
				// control wrap their write in a SuppressEvents scope.
				if (SuppressEvents) return;

				using (new SuppressEvents(this))
					numericUpDown.Value = ConvertToNumeric(trackBar.Value);

				OnValueChanged();
			};
			// Typed values take effect on Validated, which fires after the box loses focus, not on
			// each keystroke.
			numericUpDown.Validated += OnNumericUpDownValidated;
			InitToolTip();
		}

		public event ValueChangedEventHandler ValueChangedEvent;

		/// <summary>
		/// Holds the last value reported through ValueChangedEvent; it stays null until the first
		/// report, so the first change always fires.
		/// </summary>
		private decimal? prevValue;

		public bool ShowLabels
		{
			get {
				return showLabels;
			}
			set {
				showLabels = value;
				UpdateValidity();
			}
		}

		private decimal incrementSize = 0.0m;
		private decimal min = 0.0m;
		private decimal max = 0.0m;
		private int tickCount = 10;
		private bool showLabels = true;

		private SuppressEventsToken suppressEventsToken;

		private ToolTip toolTip = new ToolTip();

		private IContainer components;
		private Label lowerLabel;
		private Label upperLabel;
		private Label invalidRangeLabel;
		private TrackBar trackBar;
		private CyvirelNumericUpDown numericUpDown;
		private TableLayoutPanel tableLayoutPanel;

		public TickStyle Ticks {
			get {
				return trackBar.TickStyle;
			}
			set {
				trackBar.TickStyle = value;
				// With no ticks, the slider shrinks to its 161x20 minimum; with ticks, it gets 13
				// extra pixels of height for the marks.
				trackBar.Size = value == TickStyle.None
					? trackBar.MinimumSize
					: new System.Drawing.Size(trackBar.MinimumSize.Width, trackBar.MinimumSize.Height + 13);
			}
		}

		public string ToolTipText {
			set {
				toolTip.SetToolTip(trackBar, value);
				toolTip.SetToolTip(numericUpDown, value);
			}
		}

		/// <summary>
		/// The test is strict, so equal bounds count as invalid and disable the control.
		/// </summary>
		public bool Valid { get { return Minimum < Maximum; } }
		public decimal Minimum {
			get {
				return min;
			}
			set {
				min = value;
				lowerLabel.Text = min.ToString();
				UpdateInternals(min);
			}
		}
		public decimal Maximum {
			get {
				return max;
			}
			set {
				max = value;
				upperLabel.Text = max.ToString();
				UpdateInternals(max);
			}
		}

		public decimal Value {
			get {
				return numericUpDown.Value;
			}
			set {
				// Ignored while the range is invalid or when the value is unchanged.
				if (Valid && numericUpDown.Value != value) {
					numericUpDown.Value = value;

					using (new SuppressEvents(this))
						trackBar.Value = ConvertToIndex(value);

					OnValueChanged();
				}
			}
		}

		public int DecimalPlaces {
			set {
				numericUpDown.DecimalPlaces = value;
			}
		}

		public int TickCount {
			get {
				return tickCount;
			}
			set {
				if (value == tickCount) return;

				tickCount = value;

				UpdateTickCount(tickCount);
			}
		}

		public SuppressEventsToken SuppressEvents { get { return suppressEventsToken; } set { suppressEventsToken = value; } }

		private void InitToolTip()
		{
			toolTip.AutoPopDelay = 32767;
			toolTip.SetToolTip(lowerLabel, StringLookup.ci(-1473640494));
			toolTip.SetToolTip(upperLabel, StringLookup.ci(-1473640533));
			toolTip.SetToolTip(invalidRangeLabel, StringLookup.ci(-1473640576));
		}

		private void OnNumericUpDownValidated(object sender, EventArgs e)
		{
			if (SuppressEvents) return;

			using (new SuppressEvents(this)) trackBar.Value = ConvertToIndex(numericUpDown.Value);
			OnValueChanged();
		}

		private void OnValueChanged()
		{
			if (prevValue != null && prevValue.Value.Equals(Value)) {
				return;
			}
			ValueChangedEvent?.Invoke(this, Value);
			prevValue = Value;
		}

		private void UpdateInternals(decimal value)
		{
			// Keeps the bounds ordered by pulling the other bound to the one just set: Minimum = 8
			// with Maximum 5 makes both 8. Then min equals max, so Valid is false and the control
			// stays disabled until Maximum is raised.
			if (value == min && min > max) max = min;
			if (value == max && min > max) min = max;
			UpdateValidity();
			if (!Valid) return;


			// Gives the value of one slider step: over 100 positions, min 0 and max 5 give 0.05.
			incrementSize = (max - min) / (trackBar.Maximum - trackBar.Minimum);
			UpdateControls();
		}

		private void UpdateTickCount(int newTickCount)
		{
			// With 10 ticks this gives 100 / 10 = 10; 0 is treated as 1, and counts above 100
			// yield 0, which is clamped to 1.
			int ticks = (trackBar.Maximum - trackBar.Minimum) / Math.Max(1, newTickCount);
			trackBar.TickFrequency = Math.Max(1, ticks);

			trackBar.Update();
		}

		private void UpdateControls()
		{
			numericUpDown.Minimum = min;
			numericUpDown.Maximum = max;
			numericUpDown.Increment = incrementSize;

			// Counts the step's fractional digits: 0.05 becomes 0.5 and then 5, which is two
			// passes, so at least 2 decimal places are shown. A larger existing DecimalPlaces is
			// kept.
			int significantDigits = 0;
			decimal temp = incrementSize - decimal.Truncate(incrementSize);
			while (temp != decimal.Truncate(temp)) {
				++significantDigits;
				temp *= 10;
			}

			if (numericUpDown.DecimalPlaces < significantDigits) {
				numericUpDown.DecimalPlaces = significantDigits;
			}
			// Derives the value again from the slider position under the new range, so changing
			// the bounds can change Value.
			numericUpDown.Value = ConvertToNumeric(trackBar.Value);
		}

		private void UpdateValidity()
		{
			lowerLabel.Visible = showLabels && Valid;
			upperLabel.Visible = showLabels && Valid;
			invalidRangeLabel.Visible = showLabels && !Valid;

			Enabled = Valid;
		}

		private decimal ConvertToNumeric(int index)
		{

			// Position 40 with step 0.05 and min 0 gives 2.00.
			return index * incrementSize + min;
		}

		private int ConvertToIndex(decimal val)
		{
			if (incrementSize == 0) return 0;

			// Uses decimal.Round's default banker's rounding: 2.03 gives 40.6, which becomes
			// position 41. A zero step, which holds before any valid range is set, maps every
			// value to 0.
			return (int)decimal.Round((val - min) / incrementSize);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				// The tooltip is created directly, not through components, so it must be disposed
				// here explicitly.
				toolTip.Dispose();
				toolTip = null;

				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lowerLabel = new Label();
			this.upperLabel = new Label();
			this.invalidRangeLabel = new Label();
			this.trackBar = new TrackBar();
			this.tableLayoutPanel = new TableLayoutPanel();
			this.numericUpDown = new CyvirelNumericUpDown();
			((ISupportInitialize)(this.trackBar)).BeginInit();
			this.tableLayoutPanel.SuspendLayout();
			((ISupportInitialize)(this.numericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// lowerLabel
			// 
			this.lowerLabel.AutoSize = true;
			this.lowerLabel.Location = new System.Drawing.Point(3, 33);
			this.lowerLabel.Name = StringLookup.ci(-1473641389);
			this.lowerLabel.Size = new System.Drawing.Size(22, 13);
			this.lowerLabel.TabIndex = 0;
			this.lowerLabel.Text = StringLookup.ci(-1473641412);
			// 
			// upperLabel
			// 
			this.upperLabel.AutoSize = true;
			this.upperLabel.Location = new System.Drawing.Point(136, 33);
			this.upperLabel.Name = StringLookup.ci(-1473641422);
			this.upperLabel.Size = new System.Drawing.Size(22, 13);
			this.upperLabel.TabIndex = 1;
			this.upperLabel.Text = StringLookup.ci(-1473641441);
			// 
			// invalidRangeLabel
			// 
			this.invalidRangeLabel.Anchor = AnchorStyles.Top;
			this.invalidRangeLabel.AutoSize = true;
			this.invalidRangeLabel.Location = new System.Drawing.Point(33, 33);
			this.invalidRangeLabel.Name = StringLookup.ci(-1473641451);
			this.invalidRangeLabel.Size = new System.Drawing.Size(94, 13);
			this.invalidRangeLabel.TabIndex = 2;
			this.invalidRangeLabel.Text = StringLookup.ci(-1473641220);
			// 
			// trackBar
			// 
			this.trackBar.AutoSize = false;
			this.trackBar.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.tableLayoutPanel.SetColumnSpan(this.trackBar, 3);
			this.trackBar.Dock = DockStyle.Fill;
			this.trackBar.Location = new System.Drawing.Point(0, 0);
			this.trackBar.Margin = new Padding(0);
			this.trackBar.Maximum = 100;
			this.trackBar.MinimumSize = new System.Drawing.Size(161, 20);
			this.trackBar.Name = StringLookup.ci(-1473641241);
			this.trackBar.Size = new System.Drawing.Size(161, 33);
			this.trackBar.TabIndex = 3;
			// 
			// tableLayoutPanel
			// 
			this.tableLayoutPanel.AutoSize = true;
			this.tableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel.ColumnCount = 5;
			this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel.Controls.Add(this.trackBar, 0, 0);
			this.tableLayoutPanel.Controls.Add(this.numericUpDown, 3, 0);
			this.tableLayoutPanel.Controls.Add(this.lowerLabel, 0, 1);
			this.tableLayoutPanel.Controls.Add(this.upperLabel, 2, 1);
			this.tableLayoutPanel.Controls.Add(this.invalidRangeLabel, 1, 1);
			this.tableLayoutPanel.Location = new System.Drawing.Point(3, 3);
			this.tableLayoutPanel.Margin = new Padding(0);
			this.tableLayoutPanel.Name = StringLookup.ci(-1473641258);
			this.tableLayoutPanel.RowCount = 2;
			this.tableLayoutPanel.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel.Size = new System.Drawing.Size(222, 46);
			this.tableLayoutPanel.TabIndex = 5;
			// 
			// numericUpDown
			// 
			this.tableLayoutPanel.SetColumnSpan(this.numericUpDown, 2);
			this.numericUpDown.Location = new System.Drawing.Point(164, 0);
			this.numericUpDown.Margin = new Padding(3, 0, 0, 0);
			this.numericUpDown.Name = StringLookup.ci(-1473641278);
			this.numericUpDown.Size = new System.Drawing.Size(58, 20);
			this.numericUpDown.TabIndex = 4;
			// 
			// LabeledSlider
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.tableLayoutPanel);
			this.Name = StringLookup.ci(-1473641296);
			this.Size = new System.Drawing.Size(225, 49);
			this.Ticks = TickStyle.BottomRight;
			((ISupportInitialize)(this.trackBar)).EndInit();
			this.tableLayoutPanel.ResumeLayout(false);
			this.tableLayoutPanel.PerformLayout();
			((ISupportInitialize)(this.numericUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
