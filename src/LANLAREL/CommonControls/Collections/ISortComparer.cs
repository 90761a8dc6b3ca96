using System.Collections.Generic;

namespace Vector.LANLAREL.CommonControls.Collections
{
    /// <summary>
    /// A comparer for VListView sorting that also carries the current sort direction.
    /// </summary>
    public interface ISortComparer : System.Collections.IComparer
    {
        /// <summary>
        /// Assign your preferred SortOrderBy(Ascending/Descending/None) to your sorter
        /// </summary>
        SortOrder SortOrder { get; set; }

        /// <summary>
        /// IComparer:Compare two objects .
        /// </summary>
        bool CompareObjects { get; set; }
    }
}
