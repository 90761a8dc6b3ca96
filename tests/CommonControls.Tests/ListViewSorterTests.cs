/*
 * Drives a ListViewSorter through simulated header clicks on a real list view with three rows (b
 * 9, c 100, a 10) and reads the resulting order from the row texts. The tests cover a registered
 * numeric comparer against plain string order, reversal on a second click, the up and down header
 * images, alternating row colours, release by Dispose, and a comparer that receives whole rows.
 * Parallel runs are turned off for the assembly, so the controls are created one test at a time.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Vector.LANLAREL.CommonControls;
using Vector.LANLAREL.CommonControls.Collections;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CommonControls.Tests
{
    public class ListViewSorterTests
    {
        // Raises ColumnClick the way a click on the header does.
        class ClickableListView : ListView
        {
            /// <summary>
            /// OnColumnClick is protected, so this subclass exposes it.
            /// </summary>
            public void ClickHeader(int column) { OnColumnClick(new ColumnClickEventArgs(column)); }
        }

        // Orders whole rows by their Tag, so it only works when it gets ListViewItems.
        class ByTagComparer : SortComparerBase
        {
            /// <summary>
            /// Ignores SortOrder; ascending tags give c (1), b (2), a (3).
            /// </summary>
            public override int Compare(object x, object y)
            {
                return ((int)((ListViewItem)x).Tag).CompareTo((int)((ListViewItem)y).Tag);
            }
        }

        static ClickableListView CreateList()
        {
            ClickableListView list = new ClickableListView();
            list.View = View.Details;
            list.Columns.Add("Name");
            list.Columns.Add("Size");
            list.Columns.Add("");
            list.Items.Add(new ListViewItem(new[] { "b", "9", "" }) { Tag = 2 });
            list.Items.Add(new ListViewItem(new[] { "c", "100", "" }) { Tag = 1 });
            list.Items.Add(new ListViewItem(new[] { "a", "10", "" }) { Tag = 3 });
            list.SmallImageList = new ImageList();
            list.SmallImageList.Images.Add("up", new Bitmap(8, 8));
            list.SmallImageList.Images.Add("down", new Bitmap(8, 8));
            // Reading Handle creates the native window before any header is clicked.
            var handle = list.Handle;
            return list;
        }

        static string Order(ListView list)
        {
            return string.Concat(list.Items.Cast<ListViewItem>().Select(item => item.Text));
        }

        [Fact]
        public void ColumnClickSortsWithTheRegisteredComparerAndReversesOnTheSecondClick()
        {
            ClickableListView list = CreateList();
            list.Columns[2].ImageKey = "up";
            ListViewSorter sorter = new ListViewSorter(list);
            sorter.ColumnComparerCollection.Add("Size", new NumericComparer());
            // Column 2 has an empty header and an up image; with this flag on, the test expects
            // that image to survive clicks on other columns.
            sorter.ProtectEmptyColumns = true;

            // Numeric order 9, 10, 100 gives b, a, c, and the rows are shaded Window and
            // ControlLight in turn.
            list.ClickHeader(1);
            Assert.Equal("bac", Order(list));
            Assert.Equal("up", list.Columns[1].ImageKey);
            Assert.Equal(new[] { SystemColors.Window, SystemColors.ControlLight, SystemColors.Window },
                list.Items.Cast<ListViewItem>().Select(item => item.BackColor));

            list.ClickHeader(1);
            Assert.Equal("cab", Order(list));
            Assert.Equal("down", list.Columns[1].ImageKey);

            // Clicking another column moves the image there and clears the image on column 1.
            list.ClickHeader(0);
            Assert.Equal("abc", Order(list));
            Assert.Equal("up", list.Columns[0].ImageKey);
            Assert.True(string.IsNullOrEmpty(list.Columns[1].ImageKey));
            Assert.Equal("up", list.Columns[2].ImageKey);

            // After Dispose the sorter no longer reacts, so the order stays abc.
            sorter.Dispose();
            list.ClickHeader(1);
            Assert.Equal("abc", Order(list));
        }

        [Fact]
        public void ColumnWithoutComparerSortsInStringOrder()
        {
            ClickableListView list = CreateList();
            new ListViewSorter(list);

            // String order puts 10 before 100 before 9.
            list.ClickHeader(1);
            Assert.Equal("acb", Order(list));
        }

        [Fact]
        public void CompareObjectsComparerGetsWholeRows()
        {
            ClickableListView list = CreateList();
            ListViewSorter sorter = new ListViewSorter(list);
            sorter.ColumnComparerCollection.Add("Name", new ByTagComparer { CompareObjects = true });

            list.ClickHeader(0);
            Assert.Equal("cba", Order(list));
        }
    }
}
