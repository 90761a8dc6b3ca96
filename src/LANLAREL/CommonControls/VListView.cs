using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Vector.LANLAREL.CommonControls
{
	/// <summary>
	/// A ListView that raises scroll events, draws a message while the list is empty, and keeps the
	/// last column filling the width when the control shrinks.
	/// </summary>
	public class VListView : System.Windows.Forms.ListView
	{
		#region Constants

		// Scroll bar constants:
		private const int WM_HSCROLL = 0x0114;
		private const int WM_VSCROLL = 0x0115;
		private const int SB_HORIZONT = 0;
		private const int SB_VERTICAL = 1;

		// ListView constants:
		private const int LVM_FIRST = 0x1000;
		private const int LVM_SETEXTENDEDLISTVIEWSTYLE = (LVM_FIRST + 54);
		private const int LVM_SETITEM = (LVM_FIRST + 76);
		private const int LVM_GETSUBITEMRECT = (LVM_FIRST + 56);
		private const int LVM_GETHEADER = (LVM_FIRST + 31);
		private const int LVIR_BOUNDS = 0;
		private const int LVS_EX_SUBITEMIMAGES = 0x0002;
		private const int LVS_EX_LABELTIP = 0x00004000;
		private const int LVIF_TEXT = 0x00000001;
		private const int LVIF_IMAGE = 0x00000002;
		private const int LVIF_PARAM = 0x00000004;
		private const int LVIF_STATE = 0x00000008;
		private const int LVIF_INDENT = 0x00000010;
		private const int LVIF_NORECOMPUTE = 0x00000800;

		// WM constants
		private const int WM_PAINT = 0x000F;
		private const int WM_PRINTCLIENT = 0x0318;
		private const int WM_WINDOWPOSCHANGING = 0x46;

		// Operation flag
		public const int SWP_NOSIZE = 0x1;

		#endregion

		#region Member variables

		/// <summary>
		/// The last WM_HSCROLL/WM_VSCROLL wParam. Its low word is the scroll request code.
		/// </summary>
		private int wParam = 0;
		private bool subItemImagesEnabled = false;
		private bool labelTipEnabled = false;

		// Variables for showing user information
		private string userInformationMessage = string.Empty;
		private Font userInformationFont;
		private Color userInformationColor;

		private VListViewHeader header;

		#endregion

		#region "Structures"

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		struct LVITEM
		{
			public int mask;
			public int iItem;
			public int iSubItem;
			public int state;
			public int stateMask;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string pszText;
			public int cchTextMax;
			public int iImage;
			public int lParam;

			// Item Indent. Version 4.70, requires LVIF_INDENT
			public int iIndent;
			// The group ID that this item belongs to. Version 6.00
			public int iGroupId;

			public int cColumns;        // tile view columns
			public IntPtr puColumns;
		};

		public struct NMHDR
		{
			public IntPtr hwndFrom;
			public int idFrom;
			public int code;
		};
 
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		public struct WINDOWPOS
		{
			public IntPtr hwnd;
			public IntPtr hwndInsertAfter;
			public int x;
			public int y;
			public int cx;
			public int cy;
			public int flags;
		}

		#endregion

		#region Events

		// HScroll event:
		[Description("Occurs when the horizontal scroll position changed.")]
		public event ScrollEventHandler HScrollChanged;

		// VScroll event:
		[Description("Occurs when the vertical scroll position changed.")]
		public event ScrollEventHandler VScrollChanged;

		// Now available after init happened:
		[Description("Occurs when the parent form is loaded.")]
		public event EventHandler VControlLoaded;

		#endregion

		#region Windows API

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

		[DllImport("user32.dll", EntryPoint = "SendMessage", CharSet=CharSet.Auto)]
		private static extern IntPtr SendMessageLVI(IntPtr hWnd, int msg, int wParam, ref LVITEM lvi);

		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		private static extern int GetScrollPos(IntPtr hWnd, int nBar);

		[DllImport("user32.dll")]
		public static extern bool GetClientRect(IntPtr hWnd, ref RECT lpRect);

		[DllImport("user32.dll", EntryPoint = "SendMessage", CharSet=CharSet.Auto)]
		private static extern IntPtr SendMessageLVM_GetSubItemRect(IntPtr hWnd, int msg, int wParam, ref RECT lpRect);

		#endregion

		#region Constructor

		public VListView()
		{
			this.DoubleBuffered = true;
			this.userInformationFont = this.Font;
			this.userInformationColor = SystemColors.WindowText;
			this.header = new VListViewHeader(this);
		}

		#endregion

		#region Helper methods

		private static int HIWORD(int n) 
		{
			// The upper 16 bits of a message parameter, e.g. 0x00050003 gives 5.
			return (n >> 16) & 0xffff;
		}
        
		private static int LOWORD(int n)
		{
			// The lower 16 bits, e.g. 0x00050003 gives 3.
			return n & 0xffff;
		}

		#endregion 

		#region Own methods

		/// <summary>
		/// Raises VControlLoaded. The host must call this after the parent form loads, because
		/// nothing here calls it.
		/// </summary>
		public void OnInit()
		{
			if (this.VControlLoaded != null) 
			{
				this.VControlLoaded(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Sets an image on a subitem through LVM_SETITEM. It is shown only when
		/// SubItemImagesEnabled has added LVS_EX_SUBITEMIMAGES.
		/// </summary>
		public void SetSubItemImage(int itemIndex, int subItemIndex, int imageIndex) 
		{
			LVITEM item = new LVITEM();
			item.mask = LVIF_IMAGE;
			item.iItem = itemIndex;
			item.iSubItem = subItemIndex;
			item.iImage = imageIndex;
			SendMessageLVI(this.Handle, LVM_SETITEM, 0, ref item);
		}

		public void SetUserInformation(string strMessage, Font font, Color clr)
		{
			this.userInformationMessage = strMessage;
			this.userInformationFont = font;
			this.userInformationColor = clr;
			// Invalidate triggers WM_PAINT, where the message is drawn if the list is empty.
			this.Invalidate();
		}

		public void ClearUserInformation()
		{
			this.userInformationMessage = "";
			this.Invalidate();
		}

		private ScrollEventType GetEventType(int wParam)
		{
			// Scroll codes at or past the ScrollEventType count map to EndScroll, so the cast
			// never yields an undefined enum value.
			if (wParam < Enum.GetValues(typeof(ScrollEventType)).Length)
			{
				return (ScrollEventType)wParam;
			}
			return ScrollEventType.EndScroll;
		}

		private void FixGridlineDrawingBug(ScrollEventType type)
		{
			// Fix to Gridline Drawing Bug when scrolling w hilighted selected items
			switch (type)
			{
				case ScrollEventType.SmallDecrement:
				case ScrollEventType.SmallIncrement:
				case ScrollEventType.LargeDecrement:
				case ScrollEventType.LargeIncrement:
					// Refresh the listview, because when scrolling
					// the selections grid lines will not be drawn correctly
					this.Invalidate();
					break;
			}
		}

		#endregion

		#region WndProc

		protected override void WndProc(ref System.Windows.Forms.Message msg)
		{
			// Pass the message to the control first, except WM_WINDOWPOSCHANGING, which is passed
			// once the last column is resized.
			if (msg.Msg != WM_WINDOWPOSCHANGING)
				base.WndProc(ref msg);

			switch (msg.Msg)
			{
				case WM_WINDOWPOSCHANGING:
					// Resizes the last column before the message is passed to the control.
					this.HandleWindowPosChanging(ref msg);
					// Pass the message to the control.
					base.WndProc(ref msg);
					break;

				case WM_PAINT:
					// Check if there is a message to display.
					if (this.userInformationMessage.Length > 0) 
					{ 
						// Check if the list view is empty...
						if (this.Items.Count < 1)
						{ 
							Graphics g;

							// Draws after the base paint has finished, onto the control's own
							// surface, so the message covers the empty client area.
							g = this.CreateGraphics();
                
							try
							{
								this.PaintUserInformation(g);
							}
							finally
							{
								g.Dispose();
							}

							// Marks the message as handled.
							msg.Result = IntPtr.Zero;
						}
					}
					break;
				case WM_HSCROLL:
					// ToInt64 first, since ToInt32 throws on 64-bit once the position in the high
					// word reaches 0x8000; the cast keeps the low 32 bits.
					wParam = (int)msg.WParam.ToInt64();
					if (this.HScrollChanged != null)
					{
						this.HScrollChanged(this, new ScrollEventArgs(
							GetEventType(LOWORD(wParam)), GetScrollPos(this.Handle, SB_HORIZONT),
							ScrollOrientation.HorizontalScroll));
					}
					break;
				case WM_VSCROLL:
					wParam = (int)msg.WParam.ToInt64();
					if (this.GridLines)
						FixGridlineDrawingBug(GetEventType(LOWORD(wParam)));
					if (this.VScrollChanged != null)
					{
						this.VScrollChanged(this, new ScrollEventArgs(
							GetEventType(LOWORD(wParam)), GetScrollPos(this.Handle, SB_VERTICAL),
							ScrollOrientation.VerticalScroll));
					}
					break;
				case WM_PRINTCLIENT:
					if (this.userInformationMessage.Length > 0) 
					{ 
						// Check if the list view is empty...
						if (this.Items.Count < 1)
						{
							Graphics g;
							// For WM_PRINTCLIENT the wParam carries the target HDC, so printing
							// and snapshots include the message too.
							g = Graphics.FromHdc(msg.WParam);

							try
							{
								this.PaintUserInformation(g);
							}
							finally
							{
								g.Dispose();
							}

							msg.Result = IntPtr.Zero;
						}
					}
					break;
			}
		}

		#endregion

		#region Rest
		/// <summary>
		/// Clears the client area and draws the message centred, starting below the header and one
		/// row lower when there is room.
		/// </summary>
		protected void PaintUserInformation(Graphics g)
		{
			RECT columnHeaderBounds;
			IntPtr hColHeader;
			RECT TempRect;
			Rectangle drawBounds;
			int iRowHeight;
			TextFormatFlags flags;

			// Fill the area below the list view.
			using (SolidBrush backBrush = new SolidBrush(this.BackColor))
				g.FillRectangle(backBrush, this.ClientRectangle);

			drawBounds = this.ClientRectangle;

			try
			{
				// Get the height of the list view's column header - Which is part of the ClientRectangle...
				hColHeader = this.ColumnHeader;
				if (hColHeader != IntPtr.Zero)
				{
					columnHeaderBounds = new RECT();
					GetClientRect(hColHeader, ref columnHeaderBounds);
					drawBounds.Y += columnHeaderBounds.bottom; // Move top bound of Rectangle down to below the column header.
				}

				// Get the height of the items in the list view using the LVM_GETSUBITEMRECT message - Which are part of the ClientRectangle...

				TempRect = new RECT();
				// For LVM_GETSUBITEMRECT, top is the subitem index and left the rectangle kind.
				// This call measures item 0, used here only for the row height.
				TempRect.top = 1;
				TempRect.left = LVIR_BOUNDS;
				SendMessageLVM_GetSubItemRect(this.Handle, LVM_GETSUBITEMRECT, 0, ref TempRect);
				iRowHeight = TempRect.bottom - TempRect.top;

				// Only move down by a line height if there is enough room left in the List View.
				// List Views make sure there is at least two thirds of a line height at the bottom.
				if (drawBounds.Height > (2 * iRowHeight))
				{
					drawBounds.Y += iRowHeight; // Move top bound of Rectangle down by one row height.
				}
			}
			catch (System.Exception)
			{
				// Something went wrong - but who cares - we'll just have to do the best we can.
			}

			// Specify text formatting options.
			flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix | TextFormatFlags.NoClipping;

			TextRenderer.DrawText(g, userInformationMessage,
				userInformationFont, drawBounds, userInformationColor, flags);
		}

        void HandleWindowPosChanging(ref System.Windows.Forms.Message msg)
		{
			WINDOWPOS windowPos = (WINDOWPOS)msg.GetLParam(typeof(WINDOWPOS));
			// Without SWP_NOSIZE the new size in cx is valid.
			bool sizingChanged = ((windowPos.flags & SWP_NOSIZE) == 0);

			if (sizingChanged) 
			{
				int clientWidth;
				int controlWidth;
                			
				// Runs only when the control is shrinking, so the last column gives up width and
				// no horizontal scrollbar appears.
				if ( windowPos.cx < this.Bounds.Width ) 
				{
					controlWidth = this.Bounds.Width;
					clientWidth = this.ClientSize.Width;

					// The new width minus the border and scrollbar overhead. E.g. cx 300, Bounds
					// 320, client 300 gives 280.
					this.ResizeFreeSpaceFillingColumns(windowPos.cx - (controlWidth - clientWidth));
				}
			}
		}

		void ResizeFreeSpaceFillingColumns(int listViewWidth)
		{
			// The last column absorbs whatever the others leave. With no columns it does nothing.
			int freeSpaceFillingColumnIndex = this.Columns.Count - 1;
			if (freeSpaceFillingColumnIndex < 0)
				return;
			int sumOfOtherColumnWidths = 0;
			for (int i = 0; i < freeSpaceFillingColumnIndex; i++)
				sumOfOtherColumnWidths += this.Columns[i].Width;

			// If the other columns already exceed the width, the column shrinks to zero width, not
			// to a negative one, since -1 and -2 would auto-size it.
			this.Columns[freeSpaceFillingColumnIndex].Width = Math.Max(0, listViewWidth - sumOfOtherColumnWidths);
		}

		/// <summary>
		/// Forces a repaint of the listview, will call Update() on each Columns's header as if its width has been changed
		/// </summary>        
		public void ForceRepaint()
		{
			if (this.Columns.Count > 0)
			{           
				// Widening then narrowing by one pixel makes the header and rows redraw, and the
				// width ends unchanged.
				this.Columns[0].Width += 1;
				this.Update();
				this.Columns[0].Width -= 1;
				this.Update();
			}
		}
		#endregion

		#region Advanced Own properties

		public bool DoubleBufferedEnabled
		{
			get
            {
				return this.DoubleBuffered;
            }
			set
            {
				this.DoubleBuffered = value;
            }
		}
        
		public bool SubItemImagesEnabled
		{
			get
            {
				return this.subItemImagesEnabled;
            }
			set
            {
				this.subItemImagesEnabled = value;
				// The wParam is the mask, so only this one extended style bit is changed.
				SendMessage(this.Handle, LVM_SETEXTENDEDLISTVIEWSTYLE, LVS_EX_SUBITEMIMAGES,
					this.subItemImagesEnabled ? LVS_EX_SUBITEMIMAGES : 0);
            }
		}

		public bool LabelTipEnabled
		{
			get
            {
				return this.labelTipEnabled;
            }
			set
            {
				this.labelTipEnabled = value;
				SendMessage(this.Handle, LVM_SETEXTENDEDLISTVIEWSTYLE, LVS_EX_LABELTIP,
					this.labelTipEnabled ? LVS_EX_LABELTIP : 0);
            }
		}

		internal IntPtr ColumnHeader
		{
			get
            {
				// Returns the header window handle, or IntPtr.Zero if there is none.
				return SendMessage(this.Handle, LVM_GETHEADER, 0, 0);
            }
		}
		#endregion
	}
}
