/*
 * Shows one score table at a time in a table widget, creating a table object for each histogram
 * type on first use and caching it for later switches. The score type in the widget's
 * ScoreViewSettings picks the active table: Tables exposes only that one, while ExistingTables
 * exposes every cached table. Assigning Van stores the snapshot and hands it to the active table.
 * A settings change that alters the score type, or leaves the table needing regeneration,
 * reassigns the stored van and redraws the grid. Disposal releases every cached table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Mango.Data;

namespace Mango.Views
{
    public class ScoreTableWidget : BaseTableWidget
    {
        /// <summary>
        /// Holds one table per score type. It is filled lazily by Tables and ExistingTables and
        /// emptied only in Dispose.
        /// </summary>
        private readonly Dictionary<ScoreViewSettings.Histograms, ITable> m_tables =
          new Dictionary<ScoreViewSettings.Histograms, ITable>();
        private SnapshotVan m_van;
        /// <summary>
        /// Score type last drawn. It starts at the enum's first value, TwoBin, so an initial TwoBin
        /// setting redraws only if the table needs regeneration.
        /// </summary>
        private ScoreViewSettings.Histograms m_lastDisplayedScore;
        private IContainer components;
        public ScoreTableWidget()
        {
            InitializeComponent();
        }
        public ScoreTableWidget(ScoreViewSettings settings)
          : base(settings)
        {
            InitializeComponent();
        }
        /// <summary>
        /// Null when the base settings are not a ScoreViewSettings; Tables and ExistingTables then
        /// return null.
        /// </summary>
        private ScoreViewSettings ScoreSettings
        {
            get { return Settings as ScoreViewSettings; }
        }
        private ScoreViewSettings.Histograms LastDisplayedScore
        {
            get { return m_lastDisplayedScore; }
        }
        private void SetLastDisplayedScore(ScoreViewSettings.Histograms score)
        {
            m_lastDisplayedScore = score;
        }
        public override IEnumerable<ITable> Tables
        {
            get
            {
                if (ScoreSettings == null)
                {
                    return null;
                }

                // Reading this property can add a table, so merely asking for Tables fills the
                // cache for the selected type.
                if (!m_tables.Keys.Contains(ScoreSettings.ScoreType))
                {
                    m_tables[ScoreSettings.ScoreType] = GetTable(ScoreSettings.ScoreType);
                }

                return m_tables[ScoreSettings.ScoreType].ToEnumerable();
            }
        }
        public override IEnumerable<ITable> ExistingTables
        {
            get
            {
                if (ScoreSettings == null)
                {
                    return null;
                }

                if (!m_tables.Keys.Contains(ScoreSettings.ScoreType))
                {
                    m_tables[ScoreSettings.ScoreType] = GetTable(ScoreSettings.ScoreType);
                }

                // Also lists tables for types no longer selected; for example, after switching
                // from FourBin to TenBin both tables are returned.
                return m_tables.Values.ToList();
            }
        }
        /// <summary>
        /// Requires ScoreSettings to be non-null; otherwise Tables returns null and First throws.
        /// </summary>
        private ITable CurrentTable()
        {
            return Tables.First();
        }
        public override SnapshotVan Van
        {
            set
            {
                m_van = value;
                // The van is kept in m_van so a later type switch can give the same snapshot to
                // the newly selected table.
                CurrentTable().Van = value;
            }
        }
        protected override void OnSettingsChanged(object sender, ViewChangeInfo changeType)
        {
            if (ScoreSettings != null)
            {
                if ((LastDisplayedScore != ScoreSettings.ScoreType) ||
                    CurrentTable().NeedsRegeneration())
                {
                    // Reassigning the stored van fetches or creates the table for the new type and
                    // hands it the snapshot before the grid is drawn.
                    Van = m_van;
                    DisplayGrid();
                    // Recorded only after drawing, so if DisplayGrid throws, the old type stays
                    // and the next change tries again.
                    SetLastDisplayedScore(ScoreSettings.ScoreType);
                }
            }
            base.OnSettingsChanged(sender, changeType);
        }
        protected override bool GetVisibility(DataGridViewColumn column)
        {
            var visibility = new ColumnVisibility(Settings);
            return visibility.GetVisibility(column);
        }
        /// <summary>
        /// Maps each score type to its table class. Every defined Histograms value has a case, so
        /// the exception is reached only for values cast from other integers.
        /// </summary>
        private ITable GetTable(ScoreViewSettings.Histograms type)
        {
            ITable newTable = null;
            switch (type)
            {
                case ScoreViewSettings.Histograms.TwoBin:
                    newTable = new PositivityTable(ScoreSettings, null);
                    break;

                case ScoreViewSettings.Histograms.FourBin:
                    newTable = new FourBinTable(ScoreSettings, null);
                    break;

                case ScoreViewSettings.Histograms.TenBin:
                    newTable = new TenBinContentsTable(ScoreSettings, null);
                    break;

                case ScoreViewSettings.Histograms.FiftyBin:
                    newTable = new FiftyBinTable(ScoreSettings, null);
                    break;

                case ScoreViewSettings.Histograms.DoublePositivity:
                    newTable = new DoublePositivityTable(ScoreSettings, null);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("type", "type is invalid.");
            }
            return newTable;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Null entries are skipped. The dictionary is cleared after the loop, because
                // removing entries while enumerating Keys would throw.
                foreach (var key in m_tables.Keys)
                {
                    if (m_tables[key] != null)
                    {
                        m_tables[key].Dispose();
                    }
                }
                m_tables.Clear();
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
