/*
 * Subclasses a VListView's column header window to show a tooltip for each column. Once the list
 * raises VControlLoaded, the header handle is attached and a topmost tracking tooltip window is
 * created as its child. WndProc asks the system for hover and leave notifications, and on each
 * mouse move it records the column under the cursor; changing column clears the tooltip and
 * re-arms tracking. On hover, the column's VColumnHeader.ToolTip (or its header text) is shown 10
 * pixels below and right of the cursor; on leave it is cleared. The header handle is released when
 * the list's handle is destroyed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Vector.LANLAREL.CommonControls.Collections;
using System.Windows.Forms.VisualStyles;
using System.Linq;

namespace Vector.LANLAREL.CommonControls
{
    #region VListViewHeader

    internal class VListViewHeader : NativeWindow
    {
        #region Messages

        private const int WM_MOUSEMOVE = 0x0200;
        private const int WM_MOUSEHOVER = 0x02A1;
        private const int WM_MOUSELEAVE = 0x02A3;

        private const int TME_HOVER = 0x00000001;
        private const int TME_LEAVE = 0x00000002;

        /// <summary>
        /// Narrowed to uint, this gives 0xFFFFFFFF, which tells TrackMouseEvent to use the system's
        /// default hover delay.
        /// </summary>
        private const long HOVER_DEFAULT = 0xFFFFFFFF;

        /// <summary>
        /// Passed to SetWindowPos as the insert-after handle so the tooltip window is placed above
        /// non-topmost windows.
        /// </summary>
        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        public const Int32 TTS_NOPREFIX = 0x02;
        /// <summary>
        /// The value exceeds Int32's range, so unchecked reinterprets the bit pattern as a negative
        /// int.
        /// </summary>
        public const Int32 WS_POPUP = unchecked((int)0x80000000);
        public const Int32 TTF_IDISHWND = 0x0001;
        public const Int32 TTF_CENTERTIP = 0x0002;
        public const Int32 TTF_RTLREADING = 0x0004;
        public const Int32 TTF_SUBCLASS = 0x0010;
        public const Int32 TTF_TRACK = 0x0020;
        public const Int32 TTF_ABSOLUTE = 0x0080;
        public const Int32 TTF_TRANSPARENT = 0x0100;
        public const Int32 TTF_DI_SETITEM = 0x8000;

        public const Int32 TTM_ADDTOOL = 0x0432;
        public const Int32 TTM_DELTOOL = 0x0433;
        public const Int32 TTM_TRACKPOSITION = 0x0412;
        public const Int32 TTM_TRACKACTIVATE = 0x0411;

        public const Int32 SWP_NOSIZE = 0x0001;
        public const Int32 SWP_NOMOVE = 0x0002;
        public const Int32 SWP_NOACTIVATE = 0x0010;
        public const Int32 SW_HIDE = 0x0000;

        #endregion

        #region Struct
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
        #region TOOLINFO

        /// <summary>
        /// Sequential layout keeps the Win32 field order; CharSet.Auto here and on
        /// ToolTipAPI.SendMessage keeps the lpszText encoding consistent with the message variant
        /// sent.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct TOOLINFO
        {
            public int cbSize;
            public int uFlags;
            public IntPtr hwnd;
            public IntPtr uId;
            public VListViewHeader.RECT rect;
            public IntPtr hinst;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpszText;
            public uint lParam;
        }

        #endregion Struct

        #region TRACKMOUSEEVENT

        /// <summary>
        /// Wrapper for the TrackMouseEvents
        /// </summary>
        public struct TRACKMOUSEEVENT
        {
            #region Variables

            public uint cbSize;
            public uint dwFlags;
            public IntPtr hwndTrack;
            public uint dwHoverTime;

            #endregion
        }
        #endregion TRACKMOUSEEVENT

        #region API
        [DllImport("User32", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetClientRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("User32", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, Int32 X, Int32 Y, Int32 cx, Int32 cy, Int32 uFlags);

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out Point lpPoint);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, Int32 nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool TrackMouseEvent(ref TRACKMOUSEEVENT lpEventTrack);

        #endregion
        #endregion

        #region Variables

        /// <summary>
        /// True once TrackMouseEvent has been armed. It is reset on leave and on column change so
        /// the next mouse move re-arms it, but it is not reset after a hover.
        /// </summary>
        private bool bTracking;
        /// <summary>
        /// Its handle stays zero until OnControlLoaded runs, which is why ShowToolTip and
        /// ClearToolTip check it before sending messages.
        /// </summary>
        private NativeWindow mToolTip = new NativeWindow();
        /// <summary>
        /// A single TOOLINFO is reused, so the TTM_DELTOOL and deactivate messages in ClearToolTip
        /// describe the same tool that ShowToolTip added.
        /// </summary>
        private TOOLINFO ti = new TOOLINFO();
        private VListView parent;
        /// <summary>
        /// -1 means no column; GetToolTip returns empty for it, so a hover shows nothing.
        /// </summary>
        private int iCurrentColumn = -1;

        #endregion

        #region Constructor

        public VListViewHeader(VListView parent)
        {
            // Subclassing waits for this event; the constructor only stores the parent and wires
            // up the two handlers.
            parent.VControlLoaded += new EventHandler(OnControlLoaded);

            //Release the Native Window when the handle is destroyed
            parent.HandleDestroyed += new EventHandler(OnHandleDestroyed);

            this.parent = parent;
        }

        #endregion

        #region Methods
        internal void OnControlLoaded(object sender, EventArgs e)
        {
            // Assumes the sender is a VListView. After AssignHandle, the header's messages reach
            // WndProc below.
            AssignHandle((sender as VListView).ColumnHeader);

            CreateParams cp = new CreateParams();
            cp.ClassName = "tooltips_class32";
            cp.Caption = string.Empty;
            cp.Style = WS_POPUP | TTS_NOPREFIX;
            // Makes the header window the tooltip's parent.
            cp.Parent = this.Handle;

            mToolTip.CreateHandle(cp);
            // With SWP_NOMOVE and SWP_NOSIZE the zero coordinates are ignored; only the z-order
            // changes, and SWP_NOACTIVATE keeps focus where it is.
            SetWindowPos(mToolTip.Handle, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOACTIVATE | SWP_NOMOVE | SWP_NOSIZE);
        }
        internal void OnHandleDestroyed(object sender, EventArgs e)
        {
            ReleaseHandle();
        }
        #region ToolTip

        private void ShowToolTip(string strToolTip)
        {
            //Fill ToolTip tool Info
            ti.cbSize = Marshal.SizeOf(ti);
            // Track plus absolute mode means the tooltip appears only where TTM_TRACKPOSITION
            // places it, not where the mouse-driven default would put it.
            ti.uFlags = VListViewHeader.TTF_TRACK | VListViewHeader.TTF_ABSOLUTE | VListViewHeader.TTF_IDISHWND;
            ti.hwnd = this.Handle;
            ti.lpszText = strToolTip;
            // The tool rectangle covers the whole header client area.
            GetClientRect(this.Handle, ref ti.rect);

            //Check tooltip is created
            if (mToolTip != null && mToolTip.Handle != IntPtr.Zero)
            {
                //Add tool to control
                ToolTipAPI.SendMessage(mToolTip.Handle, TTM_ADDTOOL, 0, ref ti);

                //Notify the control to activate the tooltip
                ToolTipAPI.SendMessage(mToolTip.Handle, TTM_TRACKACTIVATE, 1, ref ti);

                //Hide tooltip
                ShowWindow(mToolTip.Handle, SW_HIDE);

                //Arrange tooltip location
                Point point;
                GetCursorPos(out point);
                // Cursor position is in screen coordinates; for example, a cursor at (300, 40)
                // puts the tooltip at (310, 50), packed by MakeLParam.
                WinAPI.SendMessage(mToolTip.Handle, TTM_TRACKPOSITION, IntPtr.Zero, MakeLParam(point.X + 10, point.Y + 10));
            }
        }

        /// <summary>
        /// Runs on every column change and leave, even if nothing was shown; the guard checks only
        /// the tooltip window handle.
        /// </summary>
        private void ClearToolTip()
        {
            //Check tooltip is created
            if (mToolTip != null && mToolTip.Handle != IntPtr.Zero)
            {
                //hide tooltip
                ShowWindow(mToolTip.Handle, SW_HIDE);

                //Notify the control to deactivate the tooltip
                ToolTipAPI.SendMessage(mToolTip.Handle, TTM_TRACKACTIVATE, 0, ref ti);

                //Delete tool from control
                ToolTipAPI.SendMessage(mToolTip.Handle, TTM_DELTOOL, 0, ref ti);
            }
        }
        #endregion

        internal static IntPtr MakeLParam(int lo, int hi)
        {
            // Packs lo into the low 16 bits and hi into the high 16 bits. Given lo=310 and hi=50,
            // the result is 50*65536+310=3277110. Casting hi to Int16 truncates values above 16
            // bits (70000 becomes 4464) and keeps the sign of negative values.
            return (IntPtr)((Int16)hi << 16 | (lo & 0xFFFF));
        }

        #region API

        /// <summary>
        /// This overload marshals a TOOLINFO by reference for the add, delete and activate
        /// messages.
        /// </summary>
        private class ToolTipAPI
        {
            [DllImport("User32", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int SendMessage(IntPtr hWnd, Int32 Msg, Int32 wParam, ref TOOLINFO lParam);
        }

        /// <summary>
        /// This overload takes raw IntPtr arguments, used for TTM_TRACKPOSITION with coordinates
        /// already packed.
        /// </summary>
        private class WinAPI
        {
            [DllImport("User32", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int SendMessage(IntPtr hWnd, Int32 Msg, IntPtr wParam, IntPtr lParam);
        }
        #endregion

        #region COLUMNINDEXCALCULATIONfromPOINT
        /// <summary>
        /// Columns are walked in collection order, adding up their widths until the running total
        /// exceeds the cursor's X, since an X equal to the total is the next column's first pixel.
        /// For example, widths 100 and 50 with X=120 give index 1. It returns -1 when the point
        /// lies to the right of the last column. Scroll offset and display order are not taken
        /// into account.
        /// </summary>
        public int GetColumnIndex(Point cursorPos)
        {
            // Screen coordinates become list view client coordinates before they are compared with
            // the summed column widths.
            Point point = parent.PointToClient(cursorPos);

            int iCurrentWidth = 0;
            for (int index = 0; index < parent.Columns.Count; index++)
            {
                iCurrentWidth += parent.Columns[index].Width;

                if (point.X < iCurrentWidth)
                {
                    return index;
                }
            }
            return -1;
        }
        #endregion

        #region COLUMNHEADERTOOLTIPSCONSTRUCTION

        private string GetToolTip(Int32 iColumnHeaderIndex)
        {
            // Covers -1 from GetColumnIndex and stale indexes after columns are removed.
            if (iColumnHeaderIndex >= parent.Columns.Count || iColumnHeaderIndex < 0)
                return String.Empty;

            // Every column must be a VColumnHeader; a plain ColumnHeader here causes an
            // InvalidCastException. An empty ToolTip falls back to the header text.
            if (((VColumnHeader)parent.Columns[iColumnHeaderIndex]).ToolTip.Length > 0)
            {
                return ((VColumnHeader)parent.Columns[iColumnHeaderIndex]).ToolTip;
            }

            return parent.Columns[iColumnHeaderIndex].Text;
        }

        #endregion

        #endregion

        #region Methods
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                #region WM_MOUSEMOVE

                case VListViewHeader.WM_MOUSEMOVE:

                    // Tracking is armed only once per column visit, so repeated moves do not
                    // restart the hover timer.
                    if (!bTracking)
                    {
                        TRACKMOUSEEVENT tme = new TRACKMOUSEEVENT();

                        //Fill Tracking object
                        tme.cbSize = (UInt32)Marshal.SizeOf(tme);
                        tme.dwFlags = VListViewHeader.TME_HOVER | VListViewHeader.TME_LEAVE;
                        tme.hwndTrack = this.Handle;
                        // Sets the default hover delay, narrowed from HOVER_DEFAULT.
                        tme.dwHoverTime = (UInt32)VListViewHeader.HOVER_DEFAULT;

                        //Notification from system on Hover and Leave from HeaderCollumn
                        TrackMouseEvent(ref tme);
                        bTracking = true;
                    }

                    //Retrieve current mouse position and Check column-tooltips.
                    //We need to do them on mouse move method because the ToolTip Appears behind the column headers if we show them on WM_MOUSEHOVER method.
                    Point CursorPos;
                    VListViewHeader.GetCursorPos(out CursorPos);
                    // Because this runs on every move, iCurrentColumn always reflects the last
                    // column seen before a hover or leave arrives.
                    int _iColumnHeaderIndex = GetColumnIndex(CursorPos);
                    if (_iColumnHeaderIndex != iCurrentColumn)
                    {
                        iCurrentColumn = _iColumnHeaderIndex;
                        ClearToolTip();
                        // Clearing the flag makes the next move re-arm tracking, so the hover
                        // delay starts again for the new column.
                        bTracking = false;
                    }
                    break;

                #endregion

                #region WM_MOUSEHOVER

                case VListViewHeader.WM_MOUSEHOVER:

                    // Uses the column recorded by the last mouse move, not the cursor position
                    // when the hover fires.
                    string strToolTip = GetToolTip(iCurrentColumn);
                    if (strToolTip.Length > 0)
                    {
                        ShowToolTip(strToolTip);
                    }
                    break;

                #endregion

                #region WM_MOUSELEAVE

                case VListViewHeader.WM_MOUSELEAVE:

                    // Tracking ends when the mouse leaves, so the flag is reset and the next move
                    // into the header re-arms it.
                    bTracking = false;
                    ClearToolTip();
                    break;

                #endregion

                default:
                    break;
            }

            // Every message, handled or not, is passed on so the header keeps its default
            // behavior.
            base.WndProc(ref m);
        }
        #endregion
    }
    #endregion
    #region VColumnHeader

    /// <summary>
    /// Adds a per-column tooltip string that defaults to empty, which makes GetToolTip fall back to
    /// the column's header text.
    /// </summary>
    public class VColumnHeader : ColumnHeader
    {
        private string toolTip = string.Empty;
        public string ToolTip
        {
            get { return toolTip; }
            set
            {
                toolTip = value;
            }
        }
    }
    #endregion
}
