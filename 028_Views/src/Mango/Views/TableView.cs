/*
 * A WinForms view that shows one statistics table widget at a time inside m_containingPanel.
 * Widgets are created once for each StatisticsTableType and cached in m_tableWidgets. Switching
 * type swaps which cached widget sits in the panel. AttachSettings prunes the cache against the
 * current settings, and SelectTableType builds or reuses a widget and pushes settings and data
 * into it. DataEntry, Draw and InstallViewType all go through SelectTableType. Click events from
 * the panel and from each widget are forwarded through FireClickNotifyEvent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Mango.Data;
using Norvevik.Data;
using System;
using System.Drawing;

namespace Mango.Views
{
    public class TableView : ViewBase
    {
        #region Member data
        private System.ComponentModel.IContainer components;
        protected Dictionary<StatisticsTableType, BaseTableWidget> m_tableWidgets = new Dictionary<StatisticsTableType, BaseTableWidget>();
        /// <summary>
        /// Minus one is a sentinel meaning no table has been selected yet. The DataEntry setter
        /// checks for it before indexing the cache.
        /// </summary>
        protected StatisticsTableType m_currentTableType = (StatisticsTableType)(-1);
        #endregion

        #region Constructors
        public TableView()
        {
            this.InitializeComponent();
        }

        public TableView(ViewSettings settings)
            : this()
        {
            this.AttachSettings(settings);
            // Settings must be attached first because TableViewSettings is derived from Settings
            // on every access.
            this.SelectTableType(this.TableViewSettings.CurrentType);
            this.m_containingPanel.Click += (sender, e) => FireClickNotifyEvent();
        }
        #endregion

        protected TableViewSettings TableViewSettings
        {
            // Recomputed on each read, so it always reflects whatever settings are currently
            // attached.
            get { return TableViewSettings.GetTableViewSettings(Settings); }
        }

        /// <summary>
        /// Base behavior first, but then we have to check if our own settings are changed -- and delete,
        /// restyle, or reconstruct with new settings as necessary for each
        /// </summary>
        public override void AttachSettings(ViewSettings settings)
        {
            base.AttachSettings(settings);
            if (this.TableViewSettings != null)
            {
                // The keys are copied to an array because entries are removed inside the loop, and
                // removing while enumerating the live key collection would throw.
                foreach (StatisticsTableType statsType in m_tableWidgets.Keys.ToArray())
                {
                    BaseTableWidget table = m_tableWidgets[statsType];
                    if (this.TableViewSettings.ContainsType(statsType))
                    {
                        if (table != null)
                            table.Settings = this.TableViewSettings.GetForType(statsType);
                    }
                    else
                    {
                        // Widgets for types that the new settings no longer contain are removed
                        // from the cache and disposed. If such a type is selected again later, a
                        // fresh widget is built.
                        m_tableWidgets.Remove(statsType);
                        table.Dispose();
                    }
                }
            }
        }

        protected StatisticsTableType ActiveTableType
        {
            get { return m_currentTableType; }
            set
            {
                m_currentTableType = value;
                // The setter re-runs selection. When SelectTableType sets this property at its
                // end, the nested call finds the widget already in the panel and takes the early
                // return, so the recursion stops after one level.
                this.SelectTableType(value);
            }
        }

        public override bool InstallViewType()
        {
            if (this.TableViewSettings == null)
                return false;

            StatisticsTableType oldStatsType = this.ActiveTableType;

            this.SelectTableType(this.TableViewSettings.CurrentType);

            // Returns true only if the active type changed. An unknown type builds no widget,
            // leaves the active type as it was, and so returns false.
            return !(oldStatsType == this.ActiveTableType);
        }

        protected void SelectTableType(StatisticsTableType type)
        {
            // Fast path: if the cached widget for this type is already the panel's first control,
            // only the file name label is refreshed.
            if (this.m_containingPanel.Controls.Count > 0 && m_tableWidgets.Keys.Contains(type) && this.m_containingPanel.Controls[0] == this.m_tableWidgets[type])
            {
                this.FileNameLabel = this.GetRegnames();
                return;
            }
            this.m_containingPanel.Controls.Clear();

            if (!m_tableWidgets.Keys.Contains(type))
            {
                BaseTableWidget newWidget = this.InitTableWidget(type);
                // For an unknown type the panel has already been cleared, so it is left empty and
                // the active type is not changed.
                if (newWidget == null)
                    return;
                m_tableWidgets[type] = newWidget;
                // The click handler is attached only when the widget is created, so reusing a
                // cached widget never subscribes it twice.
                m_tableWidgets[type].ClickNotifyEvent += this.ForwardClickNotifyEvent;
            }
            m_tableWidgets[type].Settings = this.TableViewSettings.GetForType(type);
            // The data is converted with "as", so data that is not a SnapshotVan gives the widget
            // a null van.
            m_tableWidgets[type].Van = this.Data as SnapshotVan;
            this.m_containingPanel.Controls.Add(m_tableWidgets[type]);

            this.FileNameLabel = this.GetRegnames();
            this.ActiveTableType = type;
        }

        private string GetRegnames()
        {
            // Returns an empty string when there is no data or no cube info, so the label never
            // receives null.
            if (this.Data == null || this.Data.GetCubeInfo() == null)
                return string.Empty;
            return this.Data.GetCubeInfo().Name;
        }

        private BaseTableWidget InitTableWidget(StatisticsTableType tableType)
        {
            BaseTableWidget tableWidget = null;

            // Each case casts the type-specific settings returned by GetForType. If the settings
            // object is not the expected subclass, the cast throws InvalidCastException.
            switch (tableType)
            {
                case StatisticsTableType.stt_class:
                    tableWidget = new CategoryTableWidget((ClassTableViewSettings)this.TableViewSettings.GetForType(tableType));
                    break;
                case StatisticsTableType.stt_count:
                    tableWidget = new ObjectTableWidget((ObjectCountingTableViewSettings)this.TableViewSettings.GetForType(tableType));
                    break;
                case StatisticsTableType.stt_quant:
                    tableWidget = new QuantTableWidget((QuantTableViewSettings)this.TableViewSettings.GetForType(tableType));
                    break;
                case StatisticsTableType.stt_score:
                    tableWidget = new ScoreTableWidget((ScoreViewSettings)this.TableViewSettings.GetForType(tableType));
                    break;
                case StatisticsTableType.stt_segmentation:
                    tableWidget = new CellTableWidget((CellTableViewSettings)this.TableViewSettings.GetForType(tableType));
                    break;
                case StatisticsTableType.stt_coloc:
                    tableWidget = new ColocTableWidget((ColocTableViewSettings)this.TableViewSettings.GetForType(tableType));
                    break;
                // Unknown types give null, which SelectTableType does not cache.
                default:
                    break;
            }
            return tableWidget;
        }

        private void ForwardClickNotifyEvent()
        {
            this.FireClickNotifyEvent();
        }
        #region paint methods
        protected bool ViewMatchesDesiredType()
        {
            // Returns false when there are no table settings or no cached widget for the active
            // type. Either case makes the DataEntry setter reinstall the view.
            if (this.TableViewSettings == null || this.ActiveStatisticsTable == null)
                return false;
            return this.ActiveTableType == this.TableViewSettings.CurrentType;
        }

        protected bool TableTypeExists(StatisticsTableType type)
        {
            return this.m_tableWidgets.ContainsKey(type);
        }

        protected BaseTableWidget ActiveStatisticsTable
        {
            get
            {
                if (!this.TableTypeExists(this.ActiveTableType))
                    return null;
                return this.m_tableWidgets[this.ActiveTableType];
            }
        }

        #endregion
        #region accessors
        protected override ViewSettings.ViewType ViewType
        {
            get { return ViewSettings.ViewType.EView_Table; }
        }

        public override FieldVanListEntry DataEntry
        {
            get { return base.DataEntry;}
            set
            {
                // Setting the same entry again does nothing, which avoids reinstalling the view
                // and rebinding the van.
                if (value == this.DataEntry)
                    return;

                base.DataEntry = value;

                if (!this.ViewMatchesDesiredType())
                    this.InstallViewType();

                if (value != null && this.ActiveTableType != (StatisticsTableType)(-1))
                {
                    // Only the active widget gets the new van. Other cached widgets receive data
                    // when SelectTableType shows them.
                    this.m_tableWidgets[this.ActiveTableType].Van = value.Data as SnapshotVan;
                    this.FileNameLabel = this.GetRegnames();
                }
            }
        }

        protected override IViewSettings ActiveSettings
        {
            get
            {
                // Returns the settings for the current table type, or null when no table settings
                // are attached.
                if (this.TableViewSettings != null)
                    return this.TableViewSettings.CurrentSettings;
                else
                    return null;
            }
        }
        #endregion
        #region public methods

        /// <summary>
        /// Override the draw method so we get updates
        /// </summary>
        public override void Draw()
        {
            // Re-selects the current type. When its widget is already shown, this only refreshes
            // the file name label; otherwise it rebuilds the panel and rebinds settings and data.
            this.SelectTableType(this.ActiveTableType);

            FenteRia.MemUtil.ReleaseMemory();
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (this.m_tableWidgets != null)
            {
                // Cached widgets are disposed whether or not disposing is true. Only the designer
                // components depend on that flag.
                foreach (BaseTableWidget widget in m_tableWidgets.Values)
                {
                    if (widget != null)
                        widget.Dispose();
                }
            }

            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // TableView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Margin = new System.Windows.Forms.Padding(3);
            this.Name = "TableView";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
