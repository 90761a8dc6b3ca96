/*
 * Fills a VListView from a tab-separated file and attaches a ListViewSorter to it: the first line
 * gives the column headers, each later line a row. Header text is the key the sorter uses to find
 * a comparer, and the arrow images are stored under the sorter's own image keys. Initialisation
 * and a repaint wait for the form's Load event.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Vector.Diagnostics.CommonControls;
using Vector.LANLAREL.CommonControls;
using Vector.LANLAREL.CommonControls.Collections;

namespace VListViewExample
{
    /// <summary>
    /// Does a host's part: shows the rows of a tab-separated file in a VListView that sorts on a
    /// header click. Usage: VListViewExample [rows.tsv]
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form form = new Form { Text = "VListView example", Size = new Size(720, 300) };
            VListView list = new VListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            form.Controls.Add(list);

            ListViewSorter sorter = new ListViewSorter(list);
            // A header without an entry here sorts in plain string order.
            sorter.ColumnComparerCollection.Add("Date", new DateComparer());
            sorter.ColumnComparerCollection.Add("Size", new NumericComparer());
            sorter.ColumnComparerCollection.Add("City", new GermanPostalCodeCityByCityComparer());
            sorter.ColumnComparerCollection.Add("Postal code", new GermanPostalCodeCityByPostalCodeComparer());
            sorter.ColumnComparerCollection.Add("Signal", new ByteBitPositionComparer());

            list.SmallImageList = new ImageList();
            // Registered under the sorter's keys because the sorter puts those keys into the
            // clicked column's ImageKey.
            list.SmallImageList.Images.Add(sorter.ImageKeyUp, DrawArrow(true));
            list.SmallImageList.Images.Add(sorter.ImageKeyDown, DrawArrow(false));
            list.SetUserInformation("No rows to show", list.Font, SystemColors.GrayText);

            // With no argument the list stays empty and shows the text set above.
            string[] lines = args.Length > 0 ? File.ReadAllLines(args[0]) : new string[0];
            if (lines.Length > 0)
            {
                foreach (string header in lines[0].Split('\t'))
                {
                    ISortComparer comparer;
                    string sorting = sorter.ColumnComparerCollection.TryGetValue(header, out comparer)
                        ? comparer.GetType().Name : "plain string order";
                    list.Columns.Add(new VColumnHeader { Text = header, Width = 110, ToolTip = "Sorts by " + sorting });
                }
            }
            // Starts at 1 to skip the header line.
            for (int i = 1; i < lines.Length; i++)
                list.Items.Add(new ListViewItem(lines[i].Split('\t')));

            // Runs once the windows exist; OnInit raises VControlLoaded.
            form.Load += (sender, e) =>
            {
                list.OnInit();
                form.ForceRepaintOfVListViews();
            };
            Application.Run(form);
        }

        /// <summary>
        /// In the 16 by 16 bitmap the up arrow has its base at y 10 and its tip at y 5, and the
        /// down arrow has its base at y 6 and its tip at y 11.
        /// </summary>
        static Bitmap DrawArrow(bool up)
        {
            Bitmap arrow = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(arrow))
            {
                Point[] points = up
                    ? new[] { new Point(4, 10), new Point(12, 10), new Point(8, 5) }
                    : new[] { new Point(4, 6), new Point(12, 6), new Point(8, 11) };
                g.FillPolygon(Brushes.DimGray, points);
            }
            return arrow;
        }
    }
}
