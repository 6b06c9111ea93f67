using System.Collections;
using System.Windows.Forms;

namespace Mango.Widgets {
/// <summary>
/// Sorts a listview by column (2004-09-19).
/// </summary>
/// <remarks>
/// http://support.microsoft.com/kb/320455
/// http://msdn.microsoft.com/library/en-us/dnwinforms/html/winlistviewsort.asp
/// </remarks>
public class ListViewColumnSorter: IComparer {
    /// <summary>
    /// Text is compared with case ignored under the current culture, so "abc" and "ABC" tie and
    /// "10" sorts before "9".
    /// </summary>
    private CaseInsensitiveComparer m_comparer;
    private int m_SortColumn;
    private SortOrder m_SortOrder;

    /// <summary>
    /// Initializes a new instance of the <see cref="ListViewColumnSorter"/> class.
    /// </summary>
    /// <remarks>
    /// http://msdn.microsoft.com/library/en-us/cpref/html/frlrfsystemcollectionscaseinsensitivecomparerinsensitiveclasstopic.asp
    /// </remarks>
    public ListViewColumnSorter(){
        this.SortColumn = 0;
        this.SortOrder = SortOrder.None;
        m_comparer = new CaseInsensitiveComparer();
    }

    /// <summary>
    /// Gets or sets the sort column.
    /// </summary>
    public int SortColumn {
        get { return m_SortColumn; }
        set { m_SortColumn = value; }
    }
    /// <summary>
    /// Gets or sets the sort order.
    /// </summary>
    public SortOrder SortOrder {
        get { return m_SortOrder; }
        set { m_SortOrder = value; }
    }
#region IComparer members

    /// <summary>
    /// Compares the specified objects.
    /// </summary>
    public int Compare(object x, object y) {
        // With no sort order every pair ties, so sorting leaves no defined order.
        if (SortOrder == SortOrder.None){
            return 0;
        }
        // Both arguments must be ListViewItem, and each must have a subitem at SortColumn, or the
        // cast or the index throws.
        ListViewItem listviewX = (ListViewItem)x;
        ListViewItem listviewY = (ListViewItem)y;
        int compareResult = m_comparer.Compare(listviewX.SubItems[SortColumn].Text, listviewY.SubItems[SortColumn].Text);
        if (SortOrder == SortOrder.Ascending){
            return compareResult;
        }
        if (SortOrder == SortOrder.Descending){
            return (-compareResult);
        }
        // Reached only for a SortOrder value other than None, Ascending or Descending.
        throw new System.ApplicationException(nameof(SortOrder));
    }
#endregion
}

}
