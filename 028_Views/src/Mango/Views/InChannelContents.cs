/*
 * Supplies the cell text for one table row about a single component's mask: per-channel
 * percentages of that mask's overlap with each channel's component mask, a pixel count and a row
 * label. Masks come from the colocalization contents of the shared snapshot van. Pixel and overlap
 * counts are cached per instance in two dictionaries, so repeated property reads reuse earlier
 * results. The static GetColumns builds the matching column identifiers: a row header, one column
 * per active mask, then the pixel-count column.
 */
using System.Collections.Generic;

namespace Mango.Views {
    internal class InChannelContents: BaseTableContents {
        private const string ROW_HEADER = "RowStat";
        private const string PIXEL_COUNT = "Pixel Count";
        private const string COMPONENT_POS = "% Positivity: {0}";

        private string m_inComponent;
        /// <summary>
        /// Overlap counts keyed by MakeKeyString, so each pair is computed once whatever the
        /// argument order.
        /// </summary>
        private Dictionary<string, int> m_overlapWithinDenomTable = new Dictionary<string, int>();
        /// <summary>
        /// Pixel counts per component name, filled lazily by ComponentPixelCount.
        /// </summary>
        private Dictionary<string, int> m_pixelsWithinDenomTable = new Dictionary<string, int>();

        public InChannelContents(string component,
                                 SharedRowData sharedData)
                : base(sharedData) {
            InComponent = component;
        }

        private string InComponent {
            get { return m_inComponent; }

            set { m_inComponent = value; }
        }

        public string ComponentLabel {
            get {
                // Uses the same format as the component column headers, so the row label matches
                // its column's text.
                if (!string.IsNullOrEmpty(InComponent)) {
                    return string.Format(COMPONENT_POS, InComponent);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Properties 0 through 9 each expose one channel slot, resolved through
        /// SharedData.IdToComponent.
        /// </summary>
        public string ComponentInChannel0 {
            get { return GetComponentInChannel(0); }
        }

        public string ComponentInChannel1 {
            get { return GetComponentInChannel(1); }
        }

        public string ComponentInChannel2 {
            get { return GetComponentInChannel(2); }
        }

        public string ComponentInChannel3 {
            get { return GetComponentInChannel(3); }
        }

        public string ComponentInChannel4 {
            get { return GetComponentInChannel(4); }
        }

        public string ComponentInChannel5 {
            get { return GetComponentInChannel(5); }
        }

        public string ComponentInChannel6 {
            get { return GetComponentInChannel(6); }
        }

        public string ComponentInChannel7 {
            get { return GetComponentInChannel(7); }
        }

        public string ComponentInChannel8 {
            get { return GetComponentInChannel(8); }
        }

        public string ComponentInChannel9 {
            get { return GetComponentInChannel(9); }
        }

        protected Mango.Data.ColocCartContents ColocContents {
            get {
                // Re-read on every access, and null whenever the shared data or its snapshot van
                // is missing.
                if (SharedData != null && SharedData.SnapshotVan != null) {
                    return SharedData.SnapshotVan.GetColocContents(); 
                }
                return null;
            }
        }

        public string PixelCount {
            get {
                // Empty rather than zero when there are no contents or no mask for this component.
                if (ColocContents == null || !ColocContents.ComponentMaskTable.ContainsKey(InComponent))
                    return string.Empty;
                return ComponentPixelCount(InComponent).ToString();
            }
        }

        private int ComponentPixelCount(string component) {
            // Has no null check of its own: both callers confirm that the contents and the mask
            // exist first.
            if (!m_pixelsWithinDenomTable.ContainsKey(component)) {
                m_pixelsWithinDenomTable[component] = Cyvirel.ImageMath.Inspect.PixelsAboveThresh(ColocContents.ComponentMaskTable[component], 0);
            }
            return m_pixelsWithinDenomTable[component];
        }

        private int PixelOverlapCount(string a,
                                      string b) {
            string key = MakeKeyString(a, b);
            if (!m_overlapWithinDenomTable.ContainsKey(key)) {
                // A missing mask gives 0 without being cached, so a later call tries again once
                // the masks are present.
                if (ColocContents == null || !ColocContents.ComponentMaskTable.ContainsKey(a) || !ColocContents.ComponentMaskTable.ContainsKey(b) ) {
                    return 0;
                }
                byte[,] result = null;
                // Combines the two masks into a new array and caches the PixelsAboveThresh(result,
                // 0) count of it.
                Cyvirel.ImageMath.Combine.MaskImage(ref result, ColocContents.ComponentMaskTable[a], ColocContents.ComponentMaskTable[b]);
                m_overlapWithinDenomTable[key] = Cyvirel.ImageMath.Inspect.PixelsAboveThresh(result, 0);
            }
            return m_overlapWithinDenomTable[key];
        }

        private string MakeKeyString(string a,
                                     string b) {
            List<string> list = new List<string> {a, b};

            // Sorting makes the key independent of order: (Red, Blue) and (Blue, Red) both give
            // BlueRed.
            list.Sort();

            return list[0] + list[1];
        }

        public static IEnumerable<TableContentIdentification> GetColumns(SharedRowData sharedData) {
            List<TableContentIdentification> result = new List<TableContentIdentification> {
                    BuildRowHeaderColumn()
            };

            // Column order is fixed: the row header, then the active masks in ActiveMasks order,
            // then the pixel count.
            result.AddRange(BuildComponentColumns(sharedData));
            result.Add(BuildPixelColumn());

            return result;
        }

        private static TableContentIdentification BuildRowHeaderColumn() {
            // Blank title, serialization name RowStat_column and an empty index label.
            TableContentIdentification result = new TableContentIdentification(string.Empty, GetSerializationName(ROW_HEADER));
            result.SetIndexLabel("");

            return result;
        }

        private static IEnumerable<TableContentIdentification> BuildComponentColumns(SharedRowData sharedData) {
            string component;
            List<TableContentIdentification> result = new List<TableContentIdentification>();

            // Without shared or colocalization data, only the header and pixel columns remain.
            if (sharedData != null && sharedData.ColocalizationData != null) {
                foreach (string activeMask in sharedData.ColocalizationData.ActiveMasks) {
                    component = activeMask;
                    // Mask Red gives header % Positivity: Red and serialization name % Positivity:
                    // Red_column; the index label names the ID from GetIDForComponent.
                    string columnHeader = string.Format(COMPONENT_POS, component);
                    TableContentIdentification component_column = new TableContentIdentification(columnHeader,
                                                                                                  GetSerializationName(columnHeader));
                    string titleText = string.Format("As % of {0}", sharedData.GetIDForComponent(component));
                    component_column.SetIndexLabel(titleText);
                    result.Add(component_column);
                }
            }

            return result;
        }

        private static TableContentIdentification BuildPixelColumn() {
            TableContentIdentification result = new TableContentIdentification("Pixel Count",
                                                                                GetSerializationName("Pixel Count"));
            result.SetIndexLabel("Total # of Pixels");

            return result;
        }

        private static string GetSerializationName(string columnName) {
            return string.Format("{0}_column", columnName);
        }

        private string GetComponentInChannel(int index) {
            // The slot's component name; an empty name, missing contents or an empty row component
            // all give an empty cell.
            string compInChannel0 = SharedData.IdToComponent[index];
            if (ColocContents != null && string.IsNullOrEmpty(InComponent) == false && string.IsNullOrEmpty(compInChannel0) == false) {
                // The row component compared with itself shows a fixed resource string instead of
                // a percentage.
                if (string.Equals(InComponent, compInChannel0)) {
                    return StringResources.GetString(311627895);
                }

                // The overlap is counted before the row mask is confirmed, and a missing row mask
                // still yields an empty cell below. Example: 30 overlapping pixels against 120 row
                // pixels gives 0.25.
                int overlapCount = PixelOverlapCount(compInChannel0, InComponent);
                if (!ColocContents.ComponentMaskTable.ContainsKey(InComponent)) {
                    return string.Empty;
                }
                int pixelCount = ComponentPixelCount(InComponent);
                return GetPercent(overlapCount, pixelCount);
            }
            return string.Empty;
        }

        private byte[,] GetComponentColocMask(string component,
                                              string inComponent,
                                              Dictionary<string, byte[,]> masks) {
            // Stays null unless masks is non-null and holds both keys; otherwise it starts as a
            // copy of the component mask and is then passed with both masks to LesserOf.
            byte[,] rslt = null;
            if (masks != null) {
                if (masks.ContainsKey(component) && masks.ContainsKey(inComponent)) {
                    Cyvirel.ImageMath.General.Copy(ref rslt, masks[component]);
                    Cyvirel.ImageMath.Combine.LesserOf(ref rslt, masks[component], masks[inComponent]);
                }
            }
            return rslt;
        }

        private string GetPercent(int positivePixels,
                                  int inChannelPixels) {
            // A component with no counted pixels gives an empty cell instead of a division by
            // zero.
            if (inChannelPixels == 0) {
                return string.Empty;
            }
            // P2 formats the ratio with two decimals in the current culture, e.g. 0.25 as 25.00 %.
            return ((double)positivePixels / inChannelPixels).ToString("P2");
        }
    }
}
