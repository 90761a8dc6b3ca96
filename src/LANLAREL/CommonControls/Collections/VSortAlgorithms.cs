/*
 * Comparers that order cell values as text, dates, decimals or slices of text. Each Compare
 * reverses its result for descending order and returns 0 when the order is None. Null or
 * empty-text values skip parsing and go through the shared CompareEmpty, so they sort before
 * non-empty values ascending and after them descending. The postal-code and byte:bit comparers cut
 * their text into pieces and pass those to NumericComparer.Compare, which applies the sort order
 * itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Vector.LANLAREL.CommonControls.Collections
{
	public abstract class SortComparerBase : ISortComparer, IComparer
	{
		/// <summary>
		/// Read by every Compare: Ascending and Descending choose the argument order, and None
		/// makes Compare return 0.
		/// </summary>
		protected SortOrder sortorder;
		/// <summary>
		/// Only stored here; ListViewItemComparer reads it to decide whether to pass whole items or
		/// column text.
		/// </summary>
		protected bool compareObjects;

		public SortOrder SortOrder
		{
			get { return sortorder; }
			set { sortorder = value; }
		}

		public bool CompareObjects
		{
			get { return compareObjects; }
			set { compareObjects = value; }
		}

		public SortComparerBase()
		{

		}

		public SortComparerBase(SortOrder sortOrder)
		{
			this.sortorder = sortOrder;
		}

		public SortComparerBase(SortOrder sortOrder, Boolean compareObjects)
		{
			this.sortorder = sortOrder;
			this.compareObjects = compareObjects;
		}

		#region "Abstract Methods"
		public abstract int Compare(object x, object y);
		#endregion

		#region "Methods"
		/// <summary>
		/// True when either side is null or has empty ToString() text; subclasses then use
		/// CompareEmpty instead of parsing.
		/// </summary>
		protected Boolean HasEmptyValue(object x, object y)
		{
			if (x == null || x.ToString().Equals("") || y == null || y.ToString().Equals(""))
				return true;

			return false;
		}
		/// <summary>
		/// Example: x null and y "abc" ascending gives String.Compare("", "abc"), a negative value,
		/// so x sorts first; descending flips it so x sorts last.
		/// </summary>
		protected int CompareEmpty(object x, object y)
		{
			if ((x == null || x.ToString().Equals("")) && (y == null || y.ToString().Equals("")))
				return 0;

			// The non-empty side is cast to string, so it must be a string here.
			if (x == null || x.ToString().Equals(""))
			{
				if (this.sortorder == SortOrder.Ascending)
					return String.Compare("", (string)y);
				else
					return String.Compare((string)y, "");
			}
			else
				if (y == null || y.ToString().Equals(""))
				{
					if (this.sortorder == SortOrder.Ascending)
						return String.Compare((string)x, "");
					else
						return String.Compare("", (string)x);
				}

			// Reached only when neither side is empty, which callers rule out through
			// HasEmptyValue first.
			return 0;

		}
		#endregion

	}

	public class StringComparer : SortComparerBase
	{
		#region "Methods"
		public override int Compare(object x, object y)
		{
			if (this.sortorder == SortOrder.None)
				return 0;

			if (this.HasEmptyValue(x, y))
				return this.CompareEmpty(x, y);
			else
			{
				if (this.sortorder == SortOrder.Ascending)
					return String.Compare((string)x, (string)y);
				else
					return String.Compare((string)y, (string)x);
			}
		}
		#endregion
	}

	public class DateComparer : SortComparerBase
	{
		#region "Methods"
		public override int Compare(object x, object y)
		{
			if (this.sortorder == SortOrder.None)
				return 0;

			if (this.HasEmptyValue(x, y))
				return this.CompareEmpty(x, y);

			DateTime t1 = DateTime.MinValue;
			DateTime t2 = DateTime.MinValue;

			// If either value fails to parse, the result is 0, so it counts as equal; the && skips
			// parsing y once x fails.
			if (DateTime.TryParse(x.ToString(), out t1) && DateTime.TryParse(y.ToString(), out t2))
			{
				if (this.sortorder == SortOrder.Ascending)
					return DateTime.Compare(t1, t2);
				else
					return DateTime.Compare(t2, t1);
			}

			return 0;
		}
		#endregion
	}

	public class NumericComparer : SortComparerBase
	{
		#region "Methods"
		public override int Compare(object x, object y)
		{
			if (this.sortorder == SortOrder.None)
				return 0;

			if (this.HasEmptyValue(x, y))
				return this.CompareEmpty(x, y);

			Decimal dec1 = new Decimal(0);
			Decimal dec2 = new Decimal(0);

			// Compares numerically, so "9" sorts before "10", unlike text ordering.
			if (Decimal.TryParse(x.ToString(), out dec1) && Decimal.TryParse(y.ToString(), out dec2))
			{
				if (this.sortorder == SortOrder.Ascending)
					return Decimal.Compare(dec1, dec2);
				else
					return Decimal.Compare(dec2, dec1);
			}

			return 0;
		}
		#endregion
	}

	public class GermanPostalCodeCityByCityComparer : SortComparerBase
	{
		#region "Methods"
		public override int Compare(object x, object y)
		{
			if (this.sortorder == SortOrder.None)
				return 0;

			if (this.HasEmptyValue(x, y))
				return this.CompareEmpty(x, y);
			else
			{
				string sx = x.ToString();
				string sy = y.ToString();
				// Drops the first six characters, e.g. a five-digit code and a separator, and
				// compares the rest; values need at least six characters.
				sx = sx.Substring(6);
				sy = sy.Substring(6);

				if (this.sortorder == SortOrder.Ascending)
					return String.Compare(sx, sy);
				else
					return String.Compare(sy, sx);
			}
		}
		#endregion
	}

	public class GermanPostalCodeCityByPostalCodeComparer : NumericComparer
	{
		#region "Methods"
		public override int Compare(object x, object y)
		{
			if (this.sortorder == SortOrder.None)
				return 0;

			if (this.HasEmptyValue(x, y))
				return this.CompareEmpty(x, y);
			else
			{
				string sx = x.ToString();
				string sy = y.ToString();
				// Keeps the first five characters, which NumericComparer parses as a decimal, e.g.
				// "01067" becomes 1067.
				sx = sx.Substring(0, 5);
				sy = sy.Substring(0, 5);

				return base.Compare(sx, sy);
			}
		}
		#endregion
	}

	public class ByteBitPositionComparer : NumericComparer
	{
		#region "Methods"
		public override int Compare(object x, object y)
		{
			if (this.sortorder == SortOrder.None)
				return 0;

			if (this.HasEmptyValue(x, y))
				return this.CompareEmpty(x, y);
			else
			{

				// Input Strings have the format byte:bit
				// e.g. 5:1

				string sx = x.ToString();
				string sy = y.ToString();

				sx.Trim();
				sy.Trim();

				// The value must contain ':'; the part before it is the byte, the part after it
				// the bit.
				int separator = sx.IndexOf(":");

				string byteStringPosX = sx.Substring(0, separator);
				string bitPositionStringX = sx.Substring(separator + 1);
				separator = sy.IndexOf(":");
				string byteStringPosY = sy.Substring(0, separator);
				string bitPositionStringY = sy.Substring(separator + 1);

				// Byte numbers decide first, so "10:0" sorts after "9:7"; the bit numbers only
				// break ties, e.g. "5:1" before "5:3" ascending.
				int retVal = base.Compare(byteStringPosX, byteStringPosY);

				if (retVal == 0)
					retVal = base.Compare(bitPositionStringX, bitPositionStringY);

				return retVal;

			}
		}
		#endregion
	}
}
