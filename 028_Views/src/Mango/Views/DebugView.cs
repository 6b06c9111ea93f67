using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Mango.Data;


namespace Mango.Views
    {
    /// <summary>
    /// A simple form that echoes a string taken from the snapshot data's
    /// <see cref="FieldVan.DebugString"/> property.
    /// </summary>
    public class DebugView : Form
        {
        // Fields

        /// <summary>
        /// Member variable for the <see cref="Data"/> property.
        /// </summary>
        private SnapshotVan m_data;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Label for displaying <see cref="SnapshotVan.DebugString"/>.
        /// </summary>
        private Label debugString_TextLabel;

        /// <summary>
        /// Panel in which the debug string is displayed.
        /// </summary>
        private System.Windows.Forms.Panel scrolledDisplayPanel_JDVPanel;




        #region Construction and finalization

        /// <summary>
        /// Initializing constructor.
        /// </summary>
        public DebugView()
            {
            // Builds the label and panel and wires KeyUp and FormClosing, so no event reaches this
            // form before this call completes.
            InitializeComponent();
            }

        #endregion


        #region Public properties

        /// <summary>
        /// Sets the snapshot data displayed by this view.
        /// </summary>
        public SnapshotVan Data
            {
            set
                {
                // The previous snapshot is not unsubscribed here, so assigning a second snapshot
                // leaves this view listening to the old one as well; FormClosing detaches only
                // from the last one assigned.
                m_data = value;
                // Subscription happens before the first update so that changes raised from then on
                // also refresh the label.
                subscribe_();
                // update_ reads m_data.DebugString without a null check, so assigning null reaches
                // that read with no snapshot to take it from.
                update_();
                }
            }

        #endregion


        #region Private methods

        /// <summary>
        /// Handles the <see cref="FieldVan.FieldVanChangedEvent"/> event by updating
        /// the debug string.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">Change descriptor.</param>
        private void snapshotData_FieldVanChangedEvent(
                object sender, FieldVanChangeType e)
            {
            // The change type is ignored; every kind of change rebuilds the whole debug string.
            update_();
            }

        /// <summary>
        /// Updates this view.
        /// </summary>
        private void update_()
            {
            // Update the debug string.
            debugString_TextLabel.Text = m_data.DebugString;

            // Update the form controls.
            Update();
            }

        /// <summary>
        /// Subscribes this view to the events of the snapshot.
        /// </summary>
        private void subscribe_()
            {
            // Check for null data.
            if (m_data == null)
                return;

            // Subscribe to the changed event.
            m_data.FieldVanChangedEvent +=
                new FieldVan.FieldVanChangedEventHandler(
                    snapshotData_FieldVanChangedEvent);
            }

        /// <summary>
        /// Unsubscribes this view from the events of the snapshot.
        /// </summary>
        private void unsubscribe_()
            {
            // Check for null data.
            if (m_data == null)
                return;

            // Unsubscribe from the changed event.
            m_data.FieldVanChangedEvent -=
                new FieldVan.FieldVanChangedEventHandler(
                    snapshotData_FieldVanChangedEvent);
            }

        /// <summary>
        /// Handles the <see cref="FormClosing"/> event by unsubscribing from
        /// events in the model.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">Event arguments.</param>
        private void DebugView_FormClosing(
                object sender, FormClosingEventArgs e)
            {
            // Detaching on close keeps the snapshot from holding a reference to this form through
            // its event after the window is gone.
            unsubscribe_();
            }

        /// <summary>
        /// Handles the <see cref="KeyUp"/> event, triggering a refresh
        /// if the F5 key is pressed.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">Event arguments.</param>
        private void DebugView_KeyUp(object sender, KeyEventArgs e)
            {
            // F5 forces a refresh even when the snapshot raised no change event, useful when
            // DebugString depends on state that does not fire one.
            if (e.KeyCode == Keys.F5)
                update_();
            }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// <b>true</b> if managed resources should be disposed; otherwise, 
        /// <b>false</b>.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The container is only disposed on an explicit Dispose, not from a finalizer, since
            // managed objects may already be collected then.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
            {
            this.debugString_TextLabel = new System.Windows.Forms.Label();
            this.scrolledDisplayPanel_JDVPanel = new System.Windows.Forms.Panel();
            this.scrolledDisplayPanel_JDVPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // debugString_TextLabel
            // 
            this.debugString_TextLabel.AutoSize = true;
            this.debugString_TextLabel.Location = new System.Drawing.Point(3, 0);
            this.debugString_TextLabel.Name = "debugString_TextLabel";
            this.debugString_TextLabel.Size = new System.Drawing.Size(84, 17);
            this.debugString_TextLabel.TabIndex = 0;
            this.debugString_TextLabel.Text = "debugString_TextLabel";
            // 
            // scrolledDisplayPanel_JDVPanel
            // 
            this.scrolledDisplayPanel_JDVPanel.AutoScroll = true;
            this.scrolledDisplayPanel_JDVPanel.BackColor = System.Drawing.Color.White;
            this.scrolledDisplayPanel_JDVPanel.Controls.Add(this.debugString_TextLabel);
            this.scrolledDisplayPanel_JDVPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scrolledDisplayPanel_JDVPanel.Location = new System.Drawing.Point(0, 0);
            this.scrolledDisplayPanel_JDVPanel.Name = "scrolledDisplayPanel_JDVPanel";
            this.scrolledDisplayPanel_JDVPanel.Size = new System.Drawing.Size(415, 265);
            this.scrolledDisplayPanel_JDVPanel.TabIndex = 1;
            // 
            // DebugView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(415, 265);
            this.Controls.Add(this.scrolledDisplayPanel_JDVPanel);
            this.Name = "DebugView";
            this.Text = "Debug View";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.DebugView_KeyUp);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DebugView_FormClosing);
            this.scrolledDisplayPanel_JDVPanel.ResumeLayout(false);
            this.scrolledDisplayPanel_JDVPanel.PerformLayout();
            this.ResumeLayout(false);

            }

        #endregion
        }
    }
