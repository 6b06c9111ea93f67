using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FenteRia;
using System.Runtime.CompilerServices;

namespace Mango.Views
{
	// Base class for the settings editor panels below the settings list.
	public class ViewEditorPanel : System.Windows.Forms.UserControl, SuppressEventsClient
	{
        //
        // Event handling:
        //
        public event Action ToolSettingsChangedEvent;

        // If editing with a group in mind, this can be set to suppress events from firing while
        // updating. Simplifies common settings changed event fire approach.
        public SuppressEventsToken SuppressEvents
        {
            get { return m_suppressEvents; }
            set { m_suppressEvents = value; }
        }

        //
        // Properties:
        //

        public virtual ImageViewSettings Settings
        {
            get { return m_settings; }
            set
            {
                // Unsubscribing from the previous object first keeps a replaced settings object
                // from still calling into this panel.
                if (m_settings != null)
                    m_settings.ViewSettingsChangedEvent -= this.OnSettingsObjectChanged;
                m_settings = value;
                if (m_settings != null)
                    m_settings.ViewSettingsChangedEvent += this.OnSettingsObjectChanged;
            }
        }

        public virtual bool ShowBrightnessContrastControls
        {
            set { }
        }

        public void FireSettingsChanged()
        {
            // Usually suppressed because it causes refreshes, which can cause infinite
            // recursive callbacks.
            if ((bool)this.SuppressEvents)
                return;

            if (this.ToolSettingsChangedEvent != null)
            {
                this.ToolSettingsChangedEvent();
            }
        }

        // Called when various bindable settings get changed. Put code here to update
        // to any non-bindable setting. This method is called surrounded
        // by suppress calls and can therefore call any of our Suppressable objects, like combo boxes.
        public virtual void UpdateToSettings()
        {
        }

        //
        // Event handlers:
        //

        // The update is wrapped in a suppress, which lets us put calls
        // like combo box adds that needn't throw events in the update non-bindable settings.
        void OnSettingsObjectChanged(Object sender, ViewChangeInfo info)
        {
            // Bind the appropriate settings here.
            using (new SuppressEvents(this))
            {
                this.UpdateToSettings();
            }
        }

        //
        // Construction/destruction:
        //

        protected ViewEditorPanel()
        {
            this.InitializeComponent();
            // Together with AutoSize in InitializeComponent, the panel fits its contents both ways
            // rather than keeping the designer size.
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // ViewEditorPanel
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Name = "ViewEditorPanel";
            this.Size = new System.Drawing.Size(308, 510);
            this.ResumeLayout(false);

        }

        //
        // Fields:
        //

        // Active settings. This object gets recreated on attempts to edit, so nobody should call events on it except here.
        ImageViewSettings m_settings;

        SuppressEventsToken m_suppressEvents;

        private System.ComponentModel.IContainer components = null;
	}
}
