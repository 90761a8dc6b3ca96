/*
 * Exercises VListView by feeding Win32 messages straight into its WindowTarget instead of showing
 * it on screen. WM_PRINTCLIENT renders the client area into a bitmap that is then searched for a
 * colour, which tells whether the empty-list text was drawn. A marshalled WINDOWPOS sent in
 * WM_WINDOWPOSCHANGING acts as a resize. Every list starts with columns of 100, 50 and 50 pixels
 * in a 300 by 100 control whose handle already exists.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Vector.Diagnostics.CommonControls;
using Vector.LANLAREL.CommonControls;
using Xunit;

namespace CommonControls.Tests
{
    public class VListViewTests
    {
        const int WM_WINDOWPOSCHANGING = 0x46;
        const int WM_PRINTCLIENT = 0x0318;

        static VListView CreateList()
        {
            VListView list = new VListView();
            list.View = View.Details;
            list.Size = new Size(300, 100);
            list.Columns.Add("Name", 100);
            list.Columns.Add("Size", 50);
            list.Columns.Add("Date", 50);
            var handle = list.Handle;
            return list;
        }

        /// <summary>
        /// Returns true at the first pixel whose ARGB equals the colour exactly, so only drawing in
        /// that pure colour counts.
        /// </summary>
        static bool PrintClientShows(VListView list, Color color)
        {
            using (Bitmap bitmap = new Bitmap(list.Width, list.Height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    IntPtr hdc = graphics.GetHdc();
                    Message message = Message.Create(list.Handle, WM_PRINTCLIENT, hdc, IntPtr.Zero);
                    list.WindowTarget.OnMessage(ref message);
                    graphics.ReleaseHdc(hdc);
                }
                for (int x = 0; x < bitmap.Width; x++)
                    for (int y = 0; y < bitmap.Height; y++)
                        if (bitmap.GetPixel(x, y).ToArgb() == color.ToArgb())
                            return true;
                return false;
            }
        }

        static void SendWindowPosChanging(VListView list, int cx, int flags)
        {
            VListView.WINDOWPOS windowPos = new VListView.WINDOWPOS { hwnd = list.Handle, cx = cx, cy = 100, flags = flags };
            // The structure is copied to unmanaged memory because lParam carries a pointer; the
            // finally block frees it even if the handler throws.
            IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(windowPos));
            try
            {
                Marshal.StructureToPtr(windowPos, lParam, false);
                Message message = Message.Create(list.Handle, WM_WINDOWPOSCHANGING, IntPtr.Zero, lParam);
                list.WindowTarget.OnMessage(ref message);
            }
            finally
            {
                Marshal.FreeHGlobal(lParam);
            }
        }

        [Fact]
        public void EmptyListShowsTheUserInformation()
        {
            VListView list = CreateList();
            list.SetUserInformation("No rows to show", new Font(FontFamily.GenericSansSerif, 14), Color.Red);
            Assert.True(PrintClientShows(list, Color.Red));

            list.ClearUserInformation();
            Assert.False(PrintClientShows(list, Color.Red));

            list.SetUserInformation("No rows to show", new Font(FontFamily.GenericSansSerif, 14), Color.Red);
            // A single row hides the text again even though it is still set.
            list.Items.Add("a row");
            Assert.False(PrintClientShows(list, Color.Red));
        }

        [Fact]
        public void LastColumnFillsTheWidthOnlyWhenTheListShrinks()
        {
            VListView list = CreateList();
            int border = list.Bounds.Width - list.ClientSize.Width;

            // Growing from 300 to 400 leaves the last column alone.
            SendWindowPosChanging(list, 400, 0);
            Assert.Equal(50, list.Columns[2].Width);

            // SWP_NOSIZE marks the size as unchanged, so the shrink is ignored.
            SendWindowPosChanging(list, 250, VListView.SWP_NOSIZE);
            Assert.Equal(50, list.Columns[2].Width);

            // The last column takes what the client width leaves after the other 150 pixels, for
            // example 96 with a 4 pixel border.
            SendWindowPosChanging(list, 250, 0);
            Assert.Equal(250 - border - 150, list.Columns[2].Width);
        }

        /// <summary>
        /// The list sits inside a panel to show that the walk reaches nested controls. Widths
        /// change during the repaint, yet column 0 ends at 100, and calling the extension on a null
        /// Control must not throw.
        /// </summary>
        [Fact]
        public void ForceRepaintOfVListViewsReachesNestedLists()
        {
            Form form = new Form();
            Panel panel = new Panel();
            VListView list = CreateList();
            panel.Controls.Add(list);
            form.Controls.Add(panel);
            int widthChanges = 0;
            list.ColumnWidthChanged += (sender, e) => widthChanges++;

            form.ForceRepaintOfVListViews();
            Assert.True(widthChanges > 0);
            Assert.Equal(100, list.Columns[0].Width);

            ((Control)null).ForceRepaintOfVListViews();
        }

        [Fact]
        public void OnInitRaisesVControlLoaded()
        {
            VListView list = CreateList();
            bool loaded = false;
            list.VControlLoaded += (sender, e) => loaded = true;

            list.OnInit();
            Assert.True(loaded);
        }
    }
}
