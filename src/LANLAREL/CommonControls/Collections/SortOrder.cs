/*
 * Three sort directions with fixed numeric values, each tagged with a matching Description
 * attribute.
 */
using System.ComponentModel;

namespace Vector.LANLAREL.CommonControls.Collections
{
    public enum SortOrder
    {
        [Description("Ascending")]
        Ascending = 0,
        [Description("Descending")]
        Descending = 1,
        [Description("None")]
        None = 2
    }
}
