using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Vector.LANLAREL.CommonControls.Collections;
using System.Collections.Generic;
using SortOrder = Vector.LANLAREL.CommonControls.Collections.SortOrder;
using StringComparer = Vector.LANLAREL.CommonControls.Collections.StringComparer;

namespace Vector.LANLAREL.CommonControls
{
	/// <summary>
	/// Attaches to a ListView's ColumnClick. It sorts by the clicked column with a comparer looked
	/// up by header text, stripes the rows, and shows a sort arrow.
	/// </summary>
	public class ListViewSorter : IDisposable
	{
		#region Member Variables

		private ListView listview;
		private ImageList imageList;
		private bool protectEmptyColumns;

		#endregion

		#region Win32 API Stuff

		// Constants required for ListView manipulation
		public const uint LVM_GETHEADER = 0x101F;
		public const uint HDM_SETIMAGELIST = 0x1208;
		public const uint LVM_GETCOLUMN = 0x1019;
		public const uint LVM_SETCOLUMN = 0x101A;

		public const uint LVCF_FMT = 0x0001;
		public const uint LVCF_IMAGE = 0x0010;
		public const int LVCFMT_LEFT = 0x0000;    // LVCFMT_LEFT
		public const int LVCFMT_RIGHT = 0x0001;    // LVCFMT_RIGHT
		public const int LVCFMT_CENTER = 0x0002;    // LVCFMT_CENTER
		public const int LVCFMT_IMAGE = 0x0800;    // LVCFMT_IMAGE
		public const int LVCFMT_BITMAP_ON_RIGHT = 0x1000;    // LVCFMT_BITMAP_ON_RIGHT

		// The Win32 API function to call with trivial parameters;
		[DllImport("user32.dll")]
		public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, uint wParam, uint lParam);

		// The Win32 API function to call with a handle, which is 64 bits wide in a 64-bit process;
		[DllImport("user32.dll")]
		public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, uint wParam, IntPtr lParam);

		// The Win32 API function to call for Column parameters;
		[DllImport("User32", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, uint wParam, ref LVCOLUMN lParam);


		// The structure required for column manipulation;
		[StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Auto)]
		public struct LVCOLUMN
		{
			public uint mask;
			public int fmt;
			public int cx;
			public IntPtr pszText;
			public int cchTextMax;
			public int iSubItem;
			public int iImage;
			public int iOrder;
		}

		#endregion


		#region Constructors

		public ListViewSorter()
		{
		}

		public ListViewSorter(ListView listView)
		{
			this.ListView = listView;
		}
		#endregion


		#region Collections

		// Dictionary of columns and ISortComparers
		Dictionary<string, ISortComparer> comparercollection = new Dictionary<string,ISortComparer>();

		#endregion

		#region Properties
		public ListView ListView
		{
			get { return this.listview; }
			set
			{
				// Unhooks the old list so clicks on it stop sorting. A new delegate with the same
				// target and method removes the original.
				if (this.listview != null)
					this.listview.ColumnClick -= new ColumnClickEventHandler(this.listview_ColumnClick);

				this.listview = value;

				if (this.listview != null)
					this.listview.ColumnClick += new ColumnClickEventHandler(this.listview_ColumnClick);

				// Attaches an image list that was assigned before the ListView.
				SetColumnHeaderImageList();
			}
		}

		/// <summary>
		/// Keys are column header texts, so two columns with equal text share one comparer.
		/// </summary>
		public Dictionary<string, ISortComparer> ColumnComparerCollection
		{
			get { return this.comparercollection; }
			set { this.comparercollection = value; }
		}

		int columnLastSort = -1;
		/// <summary>
		/// Starts at Descending with no last column, so the first click on any column sorts
		/// Ascending.
		/// </summary>
		private SortOrder sortorder = SortOrder.Descending;
		private string imageKeyUp = "up";
		private string imageKeyDown = "down";

		public string ImageKeyUp
		{
			get { return this.imageKeyUp; }
			set { this.imageKeyUp = value; }
		}

		public string ImageKeyDown
		{
			get { return this.imageKeyDown; }
			set { this.imageKeyDown = value; }
		}

		public ImageList ImageList
		{
			get { return this.imageList; }
			set 
			{ 
				this.imageList = value;
				// Applies at once if ListView is already set, else when ListView is set.
				SetColumnHeaderImageList();
			}
		}

		public bool ProtectEmptyColumns
		{
			get { return this.protectEmptyColumns; }
			set { this.protectEmptyColumns = value; }
		}

		#endregion

		#region Methods

		private void listview_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			this.Sort(e.Column);
		}

		protected void Sort(int column)
		{
			// A repeated click on the same column reverses the order. A new column always starts
			// Ascending.
			if (column == this.columnLastSort)
			{
				if (this.sortorder == SortOrder.Ascending)
					this.sortorder = SortOrder.Descending;
				else
					this.sortorder = SortOrder.Ascending;
			}
			else
				this.sortorder = SortOrder.Ascending;

			ISortComparer comparer = null;

			// Throws if column is outside Columns.
			if (comparercollection.ContainsKey(this.listview.Columns[column].Text))
				comparer = comparercollection[this.listview.Columns[column].Text];
			else
				comparer = new StringComparer();

			ListViewItemComparer listitemcomparer = new ListViewItemComparer(column, comparer);
			listitemcomparer.SortOrder = this.sortorder;
			this.listview.ListViewItemSorter = listitemcomparer;
			this.listview.Sort();

			// Stripes by the new Index after sorting, so odd rows get ControlLight.
			foreach (ListViewItem item in this.listview.Items)
			{
				if (item.Index % 2 == 1)
					item.BackColor = SystemColors.ControlLight;
				else
					item.BackColor = SystemColors.Window;
			}
			
			this.SetImage(column, this.sortorder);
			this.columnLastSort = column;
		}

		protected void SetImage(int column, SortOrder sortorder)
		{
			if (this.imageList == null && this.listview.SmallImageList == null)
				return;

			string ImageKey = string.Empty;

			foreach (ColumnHeader col in this.ListView.Columns)
			{
				// With protectEmptyColumns, columns with empty header text keep their ImageKey.
				if (!protectEmptyColumns || (protectEmptyColumns && col.Text.Length > 0))
				{
					// Clears arrows on all columns before setting the one for the sorted column.
					col.ImageKey = null;
				}
			}

			if (protectEmptyColumns)
			{
				ColumnHeader col = this.ListView.Columns[column];
				if (col != null)
				{
					if (col.Text.Length <= 0)
						return;
				}
			}

			if (sortorder == SortOrder.Ascending)
				ImageKey = ImageKeyUp;
			else
				ImageKey = ImageKeyDown;

			if (ImageKey != null)
			{
				if (this.imageList != null && this.imageList.Images.ContainsKey(ImageKey))
				{

					// Determine existing column justification
					// i.e. when switching between ListView view modes
					// e.g. From Small-Icons to Report-View
					int existingFormat = 0;

					try
					{
						LVCOLUMN lvcolumn = new LVCOLUMN();
						lvcolumn.mask = LVCF_FMT;
						lvcolumn.fmt = LVCFMT_LEFT;
						lvcolumn.iImage = 0;
						lvcolumn.pszText = IntPtr.Zero;
						lvcolumn.cchTextMax = 0;
						lvcolumn.cx = 0;
						lvcolumn.iSubItem = 0;
						lvcolumn.iOrder = 0;
						ListViewSorter.SendMessage(this.listview.Handle, ListViewSorter.LVM_GETCOLUMN, (uint)column, ref lvcolumn);

						// CENTER is tested before RIGHT, so this keeps the column's alignment when
						// the image flags are added.
						if ((lvcolumn.fmt & LVCFMT_CENTER) != 0)
							existingFormat = LVCFMT_CENTER;
						else if ((lvcolumn.fmt & LVCFMT_RIGHT) != 0)
							existingFormat = LVCFMT_RIGHT;
						else
							existingFormat = LVCFMT_LEFT;
					}
					catch { }

					// Change the .fmt member if the column header to have
					// of the image to the right of the text. 
					LVCOLUMN lvc = new LVCOLUMN();
					lvc.mask = LVCF_FMT | LVCF_IMAGE;
					// Keeps the alignment and puts the image to the right of the header text.
					lvc.fmt = existingFormat | LVCFMT_IMAGE | LVCFMT_BITMAP_ON_RIGHT;
					lvc.iImage = this.imageList.Images.IndexOfKey(ImageKey);
					lvc.pszText = IntPtr.Zero;
					lvc.cchTextMax = 0;
					lvc.cx = 0;
					lvc.iSubItem = 0;
					lvc.iOrder = 0;
					try
					{
						ListViewSorter.SendMessage(this.listview.Handle, ListViewSorter.LVM_SETCOLUMN, (uint)column, ref lvc);
					}
					catch
					{
                        // there is a strange bug when using this approach,
                        // that the whole .net application crashes, after startin up N times the same application i.e. on multi user PCs
                        // to prevent this bug, disable IMAGELIST just after the first time error occured
                        imageList = null;
					}
				}
				else if (this.listview.SmallImageList != null && this.listview.SmallImageList.Images.ContainsKey(ImageKey))
				{
					this.ListView.Columns[column].ImageKey = ImageKey;
				}
			}
		}

		#endregion
		public void Dispose()
		{
			if (this.listview != null)
				this.listview.ColumnClick -= new ColumnClickEventHandler(this.listview_ColumnClick);

			if (this.comparercollection != null)
				this.comparercollection.Clear();

			// The sorter disposes the assigned ImageList, so that list must not be used elsewhere
			// afterwards.
			if (this.imageList != null)
				this.imageList.Dispose();
		}


		#region Sorting Extension

		/// <summary>
		/// Set the ListView column header imagelist.
		/// </summary>
		private void SetColumnHeaderImageList()
		{
			if (listview == null || imageList == null) return;

			try
			{
				IntPtr hHeader;
				// Get the handle to the list view header
				hHeader = SendMessage(listview.Handle, LVM_GETHEADER, 0, 0);
				// Associate the image list with the list view header
				SendMessage(hHeader, HDM_SETIMAGELIST, 0, imageList.Handle);
			}
			catch
			{
                // there is a strange bug when using this approach,
                // that the whole .net application crashes, after startin up N times the same application i.e. on multi user PCs
                // to prevent this bug, disable IMAGELIST just after the first time error occured
                imageList = null;
			}
		}

		#endregion
	}
}
