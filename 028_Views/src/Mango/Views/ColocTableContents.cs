/*
 * Forms the base for rows of the colocalization table. Subclasses supply the statistic type, the
 * colocalization value, the denominator and the amount for each component, and ten fixed
 * properties expose component amounts 0 through 9. Columns are built statically in this order: row
 * header, colocalization, one column for each active component mask in the snapshot's
 * colocalization contents, then the denominator. Helpers fetch the colocalization contents through
 * the shared row data on every access, giving zero or null when any link is missing. Pixel counts
 * of each component inside the denominator mask are cached by stain name.
 */
using System;
using System.Collections.Generic;
using Cyvirel.ClassifierData;
using Cyvirel.ImageMath;
using Mango.Data;

namespace Mango.Views
{
    internal abstract class ColocTableContents : BaseTableContents
    {
        /// <summary>
        /// A cache for this row only, keyed by stain name. Nothing here clears it, so the first
        /// count found for a stain is reused even if the contents change later.
        /// </summary>
        private Dictionary<String, Int32> m_componentPixelCountTable = new Dictionary<String, Int32>();

        protected ColocTableContents(SharedRowData sharedData) : base(sharedData)
        {
        }

        #region "Abstract Methods and Properties"
        public abstract String StatType { get; }
        public abstract String Coloc { get; }
        public abstract String Denominator { get; }
        public abstract String GetComponentAmount(Int32 index);
        #endregion
        #region Properties
        /// <summary>
        /// Each property passes its fixed index to GetComponentAmount; these properties cover at
        /// most ten components.
        /// </summary>
        public String ComponentAmount0 { get { return GetComponentAmount(0); } }
        public String ComponentAmount1 { get { return GetComponentAmount(1); } }
        public String ComponentAmount2 { get { return GetComponentAmount(2); } }
        public String ComponentAmount3 { get { return GetComponentAmount(3); } }
        public String ComponentAmount4 { get { return GetComponentAmount(4); } }
        public String ComponentAmount5 { get { return GetComponentAmount(5); } }
        public String ComponentAmount6 { get { return GetComponentAmount(6); } }
        public String ComponentAmount7 { get { return GetComponentAmount(7); } }
        public String ComponentAmount8 { get { return GetComponentAmount(8); } }
        public String ComponentAmount9 { get { return GetComponentAmount(9); } }

        protected ColocCartContents ColocContents
        {
            get
            {
                // Fetched again on every read. Null when the shared data, its snapshot or the
                // contents are missing.
                return (SharedData != null && SharedData.SnapshotVan != null) ? SharedData.SnapshotVan.GetColocContents() : null;
            }
        }

        protected Boolean HaveColocContents { get { return ColocContents != null; } }

        /// <summary>
        /// Zero when there are no colocalization contents, so callers can divide or format without
        /// a null check.
        /// </summary>
        protected Int32 ColocPixelCount { get { return HaveColocContents ? ColocContents.ColocPixelCount : 0; } }

        protected Int32 DenominatorPixelCount { get { return HaveColocContents ? ColocContents.DenominatorPixelCount : 0; } }
        #endregion

        #region "Public Methods"
        public static IEnumerable<TableContentIdentification> GetColumns(SharedRowData sharedData)
        {
            // The order here is the order the columns appear: header, colocalization, components,
            // then denominator.
            List<TableContentIdentification> output = new List<TableContentIdentification>() { BuildRowHeaderColumn(), BuildColocColumn() };
            output.AddRange(BuildComponentColumns(sharedData));
            output.Add(BuildDenominatorColumn());
            return output;
        }
        #endregion
        #region "Protected Methods"
        protected Int32 GetComponentPixelCountWithinDenominator(Int32 index)
        {
            // Unlike the property helpers, this assumes SharedData is set and that index has an
            // entry in IdToComponent.
            string stainName = SharedData.IdToComponent[index];
            if (!m_componentPixelCountTable.ContainsKey(stainName))
            {
                byte[,] mask = GetComponentMask(stainName);
                // When there are no contents, GetComponentMask already gives null, so the check
                // stops before touching DenominatorMask. A zero returned here is not cached, so
                // later calls try again.
                if (mask == null || ColocContents.DenominatorMask == null)
                {
                    return 0;
                }
                byte[,] combinedComponent = null;
                // combinedComponent starts null and is filled by MaskImage through ref from the
                // component mask and the denominator mask.
                Combine.MaskImage(ref combinedComponent, mask, ColocContents.DenominatorMask);
                // A threshold of 0 counts the pixels whose value is above zero in the combined
                // mask.
                m_componentPixelCountTable[stainName] = Inspect.PixelsAboveThresh(combinedComponent, 0);
            }
            return m_componentPixelCountTable[stainName];
        }
        protected byte[,] GetComponentMask(String componentName)
        {
            if (HaveColocContents && ColocContents.ComponentMaskTable.ContainsKey(componentName))
            {
                return ColocContents.ComponentMaskTable[componentName];
            }
            return null;
        }
        #endregion
        #region "Private Methods"
        private static TableContentIdentification BuildRowHeaderColumn()
        {
            TableContentIdentification rowHeaderColumn = new TableContentIdentification(String.Empty, "row_header");
            rowHeaderColumn.SetIndexLabel(Mango.Properties.Resources.RowNameHeaderText);
            return rowHeaderColumn;
        }

        private static TableContentIdentification BuildColocColumn()
        {
            TableContentIdentification colocColumn = new TableContentIdentification(CategoryTableContents.ColocRegionName, CategoryTableContents.ColocRegionName);
            colocColumn.SetIndexLabel(Mango.Properties.Resources.ColocHeaderText);
            return colocColumn;
        }

        private static IEnumerable<TableContentIdentification> BuildComponentColumns(SharedRowData sharedData)
        {
            List<TableContentIdentification> output = new List<TableContentIdentification>();
            // When the data is missing, the list is empty, so the table still gets its header,
            // colocalization and denominator columns.
            if (sharedData != null && sharedData.SnapshotVan != null)
            {
                ColocCartContents localCartContents = sharedData.SnapshotVan.GetColocContents();
                if (localCartContents != null)
                {
                    foreach (String loopStainName in localCartContents.ActiveMasks)
                    {
                        // The tag is "positive_" plus the stain name, e.g. "positive_Red". The
                        // label shows the component's ID from the shared data, not its name.
                        String columnTagName = String.Format("positive_{0}", loopStainName);
                        TableContentIdentification columnToAdd = new TableContentIdentification(columnTagName, columnTagName);
                        String columnLabel = String.Format(Mango.Properties.Resources.ColocPentagonLabelFormat, sharedData.GetIDForComponent(loopStainName));
                        columnToAdd.SetIndexLabel(columnLabel);
                        output.Add(columnToAdd);
                    }
                }
            }
            return output;
        }

        private static TableContentIdentification BuildDenominatorColumn()
        {
            // The denominator name serves as the tag, the identifier and the visible label.
            TableContentIdentification denominatorColumn = new TableContentIdentification(CategoryTableContents.DenominatorName, CategoryTableContents.DenominatorName);
            denominatorColumn.SetIndexLabel(CategoryTableContents.DenominatorName);
            return denominatorColumn;
        }
        #endregion
    }
}
