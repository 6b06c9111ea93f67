using System;
using System.Collections.Generic;
using Mango.Data;
using FenteRia;

namespace Mango.Widgets
{
    /// <summary>
    /// The selection strategy widget.  Let the user select a SelectionStrategy.
    /// </summary>
    public partial class SelectionStrategyWidget : System.Windows.Forms.UserControl, SuppressEventsClient
    {
        private SuppressEventsToken TheSuppressEventsToken;
        private string TheTissueCategoryName;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SelectionStrategyWidget()
        {
            InitializeComponent();
            FixupUI();
        }

        /// <summary>
        /// Keep a master list of the selection grid sizes.
        /// </summary>
        public static List<DisplayPair> SelectionGrids = new List<DisplayPair>
            { new DisplayPair(SelectionStrategy.GridSize.GridSize1, Res.GridSize20x),
              new DisplayPair(SelectionStrategy.GridSize.GridSize2, Res.GridSize21x),
              new DisplayPair(SelectionStrategy.GridSize.GridSize3, Res.GridSize30x),
              new DisplayPair(SelectionStrategy.GridSize.GridSize4, Res.GridSize31x),
              new DisplayPair(SelectionStrategy.GridSize.GridSize5, Res.GridSize32x) };


        /// <summary>
        /// Allows the client to subscribe to a change in the SelectionStrategy.
        /// </summary>
        public event Action SelectionStrategyChangedEvent;

        /// <summary>
        /// The suppress events client allows us to suppress events.
        /// </summary>
        public SuppressEventsToken SuppressEvents
        {
            get { return TheSuppressEventsToken; }
            set { TheSuppressEventsToken = value; }
        }

        /// <summary>
        /// The name of the TissueCategory whose editor is creating this widget.
        /// </summary>
        public string TissueCategoryName
        {
            get { return TheTissueCategoryName; }
            set { TheTissueCategoryName = value; }
        }

        /// <summary>
        /// Return the selection strategy activated in the UI.
        /// </summary>
        public SelectionStrategy Strategy
        {
            get
            {
                return GetStrategy();
            }
        }

        /// <summary>
        /// Given a selection strategy, select what it indicates in the UI.
        /// </summary>
        /// <param name="strategy">The selection strategy used to update the UI.</param>
        public void UpdateToStrategy(SelectionStrategy strategy)
        {
            using (new FenteRia.SuppressEvents(this))
            {
                // Set what strategy is activated.
                switch (strategy.StrategyType)
                {
                    case SelectionStrategy.SelectionType.WholeField:
                        WholeFieldRadioButton.Checked = true;
                        // NumericUpDown throws ArgumentOutOfRangeException for values outside
                        // Minimum..Maximum. The count boxes allow at most 10000, so a strategy
                        // with more fields fails here.
                        WholeFieldNumericBox.Value = strategy.NumberOfFields;
                        break;

                    case SelectionStrategy.SelectionType.DetailLevel:
                        SetImageBaseGroups(strategy);
                        // The group settings are applied before the radio is checked, so when
                        // Detail's CheckedChanged runs, the threshold and grid already reflect the
                        // strategy.
                        DetailRadioButton.Checked = true;
                        break;


                    case SelectionStrategy.SelectionType.BestField:
                        SetImageBaseGroups(strategy);
                        BestFieldRadioButton.Checked = true;
                        BestFieldNumericBox.Value = strategy.NumberOfFields;
                        break;


                    case SelectionStrategy.SelectionType.BestBlock:
                        SetImageBaseGroups(strategy);
                        BestBlockRadioButton.Checked = true;
                        BestBlockNumericBox.Value = strategy.NumberOfFields;
                        break;

                    default:
                        // An unknown type throws after the suppression scope is entered but before
                        // any control changes. The UI is left as it was.
                        throw new ArgumentException(Res.ExBadStrategyType);

                }
            }
        }

        /// <summary>
        /// Take a strategy and initialize the ImageBaseGroup portion of the UI.
        /// </summary>
        /// <param name="strategy">The selection strategy used to update the ImageBaseGroups in the UI.</param>
        private void SetImageBaseGroups(SelectionStrategy strategy)
        {
            using (new FenteRia.SuppressEvents(this))
            {
                // UseImageBaseGroupCheckBox is a RadioButton sharing a parent with
                // WholeFieldRadioButton, so checking it unchecks WholeField. This is how the
                // image-base strategies turn the whole-field option off.
                UseImageBaseGroupCheckBox.Checked = true;
                ImageBaseThresholdNumericBox.Value = strategy.Threshold;
                EnableGridSelectionCheckBox.Checked = strategy.Grid != SelectionStrategy.GridSize.NotUsed;
                // SelectedValue is matched against the DisplayPair "Value" member. When the grid
                // is unused, the combo keeps its previous choice.
                if (EnableGridSelectionCheckBox.Checked) GridSizeComboBox.SelectedValue = strategy.Grid;
            }
        }

        /// <summary>
        /// Initialize all the UI bits.
        /// </summary>
        private void FixupUI()
        {
            using (new FenteRia.SuppressEvents(this))
            {
                TissueCategoryName = string.Empty;
                // Binding the data source selects the first item and raises SelectedIndexChanged.
                // Doing it under suppression keeps construction from announcing a change. It must
                // come before UpdateActiveControls so the combo has items.
                GridSizeComboBox.DataSource = SelectionGrids;
            }

            UpdateActiveControls();
        }

        /// <summary>
        /// Enable and disable relevant bits in the UI appropriate for the current state.
        /// </summary>
        private void UpdateActiveControls()
        {
            using (new FenteRia.SuppressEvents(this))
            {
                BestBlockNumericBox.Enabled = BestBlockRadioButton.Checked;
                BestFieldNumericBox.Enabled = BestFieldRadioButton.Checked;
                ImageBaseThresholdNumericBox.Enabled = UseImageBaseGroupCheckBox.Checked;
                groupBox1.Enabled = UseImageBaseGroupCheckBox.Checked;
                WholeFieldNumericBox.Enabled = WholeFieldRadioButton.Checked;

                if (UseImageBaseGroupCheckBox.Checked)
                {
                    // Require at least one active strategy to be chosen
                    if (!DetailRadioButton.Checked && !BestFieldRadioButton.Checked && !BestBlockRadioButton.Checked)
                    {
                        // Without a checked radio in the panel, CurrentSelectionType would have no
                        // image-base type to return. Detail is the fallback because it needs
                        // neither a count nor a grid.
                        DetailRadioButton.Checked = true;
                    }
                    GridSizeComboBox.Enabled = EnableGridSelectionCheckBox.Checked;

                }

            }
        }

        /// <summary>
        /// Helper method.  Take the current UI state and generates the strategy corresponding to it.
        /// </summary>
        /// <returns>The SelectionStrategy corresponding to our state.</returns>
        private SelectionStrategy GetStrategy()
        {
            // Get what selection strategy is selected

            SelectionStrategy.SelectionType type = CurrentSelectionType();
            int thresh = CurrentThreshold(type);
            int numFields = CurrentNumberOfFields(type);
            // The cast assumes the combo has a selection. The grid value is read only when both
            // the image-base option and grid selection are on; otherwise it is NotUsed.
            SelectionStrategy.GridSize grid = UseImageBaseGroupCheckBox.Checked && EnableGridSelectionCheckBox.Checked ? (SelectionStrategy.GridSize)GridSizeComboBox.SelectedValue : SelectionStrategy.GridSize.NotUsed;
            return new SelectionStrategy(TissueCategoryName, type, numFields, thresh, grid);
        }

        /// <summary>
        /// Given our current state, return the selection type selected.
        /// </summary>
        /// <returns>The selection strategy selected in our UI.</returns>
        private SelectionStrategy.SelectionType CurrentSelectionType()
        {
            // Get what selection strategy is selected
            if (WholeFieldRadioButton.Checked) return SelectionStrategy.SelectionType.WholeField;
            // The image-base radios sit in groupBox1, a separate radio group, so one of them can
            // stay checked while WholeField is also checked. WholeField must therefore be tested
            // first, or a stale choice inside the panel would win.
            if (DetailRadioButton.Checked) return SelectionStrategy.SelectionType.DetailLevel;
            if (BestFieldRadioButton.Checked) return SelectionStrategy.SelectionType.BestField;
            if (BestBlockRadioButton.Checked) return SelectionStrategy.SelectionType.BestBlock;

            // Reached only when no radio is checked. The designer checks WholeField at start, and
            // UpdateActiveControls forces Detail on inside the panel, so this should not happen in
            // normal use.
            throw new ApplicationException(Res.ExUnexpectedSelectionMethod);
        }

        /// <summary>
        /// Give the current state and selection type, return the threshold.
        /// </summary>
        /// <param name="selectionType">Current selection type.</param>
        /// <returns>the threshold for the given selection type.</returns>
        private int CurrentThreshold(SelectionStrategy.SelectionType selectionType)
        {
            // WholeField does not use the density threshold, so it always reports 0 regardless of
            // the box.
            return selectionType == SelectionStrategy.SelectionType.WholeField ? 0 :
                (int)ImageBaseThresholdNumericBox.Value;
        }

        /// <summary>
        /// Given our current state and selection type, return the number of fields.
        /// </summary>
        /// <param name="selectionType">Current selection type.</param>
        /// <returns>Returns the number of fields.</returns>
        private int CurrentNumberOfFields(SelectionStrategy.SelectionType selectionType)
        {
            switch (selectionType)
            {
                case SelectionStrategy.SelectionType.BestField:
                    return (int)BestFieldNumericBox.Value;

                case SelectionStrategy.SelectionType.BestBlock:
                    return (int)BestBlockNumericBox.Value;

                case SelectionStrategy.SelectionType.WholeField:
                    return (int)WholeFieldNumericBox.Value;
                // DetailLevel uses blocks already flagged, so it carries no count; 0 is stored.
                case SelectionStrategy.SelectionType.DetailLevel:
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Handle the activation of one of the user's controls.  Regenerate the strategy and post a selection strategy
        /// changed event.
        /// </summary>
        /// <param name="sender">We don't care about the sender.</param>
        /// <param name="e">We don't care about the event args.</param>
        private void StrategyActivateHandler(object sender, EventArgs e)
        {
            // Controls are updated before raising the event so listeners reading Strategy see the
            // enforced state, for example Detail forced on.
            UpdateActiveControls();
            // Events are raised only when someone subscribed and suppression is not active.
            // Programmatic updates through UpdateToStrategy therefore stay silent.
            if (SelectionStrategyChangedEvent != null && !SuppressEvents)
            {
                SelectionStrategyChangedEvent();
            }
        }
    }
}
