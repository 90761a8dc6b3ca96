/*
 * Adapts the sort comparers to ListView sorting: Compare reads one sub-item column from two
 * ListViewItems, pushes its own sort order into the column's comparer and delegates to it.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Vector.LANLAREL.CommonControls.Collections;
using StringComparer = Vector.LANLAREL.CommonControls.Collections.StringComparer;

namespace Vector.LANLAREL.CommonControls
{
	/// <summary>
	/// This class handles the comparison of two ListViewItems.
	/// It uses either the default String-Comparer or a given ISortComparer, assigned to a concrete column.
	/// </summary>
	class ListViewItemComparer : SortComparerBase
	{
		/// <summary>
		/// Sub-item index to compare; stays 0, the item's first column, unless a constructor sets
		/// it.
		/// </summary>
		int col;
		ISortComparer comparer;

		#region Constructors

		public ListViewItemComparer()
		{
		}

		public ListViewItemComparer(ISortComparer comparer)
		{
			this.col = 0;
			this.comparer = comparer;
		}

		public ListViewItemComparer(int column)
		{
			this.col = column;
		}

		public ListViewItemComparer(int column, ISortComparer comparer)
		{
			this.col = column;
			this.comparer = comparer;
		}

		#endregion

		#region Properties

		public ISortComparer Comparer
		{
			get { return this.comparer; }
			set { this.comparer = value; }
		}

		#endregion


		#region Methods

		public override int Compare(object x, object y)
		{

			string first = ((ListViewItem)x).SubItems[col].Text;
			string second = ((ListViewItem)y).SubItems[col].Text;

			// Without an assigned comparer, a new StringComparer is made on every call, carrying
			// this sort order.
			if (this.comparer == null)
			{
				ISortComparer comparer = new StringComparer();
				comparer.SortOrder = this.sortorder;

				return comparer.Compare(first, second);
			}
			else
			{
				// Overwrites the assigned comparer's order on every call, so a comparer shared
				// between columns takes the order of the latest sort.
				this.comparer.SortOrder = this.sortorder;

				// With CompareObjects set, the comparer receives the whole ListViewItems instead
				// of the column text.
				if (this.comparer.CompareObjects)
					return this.comparer.Compare(x, y);
				else
					return this.comparer.Compare(first, second);
			}
		}

		#endregion

	}
}
