/*
 * Animates the row heights of a three-row panel grid (rows 0 to totalrows) so a panel can be
 * expanded, collapsed, maximized or snapped, with row 0 usually absorbing whatever parent height
 * is left. Each public method except MaximizeFirstInstant computes target pixel heights into an
 * array and passes it to ResizePanel. ResizePanel runs one GridLengthAnimation per row and, once
 * the animation completes, writes the targets as fixed pixel heights. Blockers.AnimationInProgress
 * is true from the start of a storyboard until its completion. MaximizeFirstInstant assigns
 * heights directly, without animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace Melratra
{
    class GridBehaviour
    {
        /// <summary>
        /// This is the highest row index used by every loop, so MainGrid needs at least totalrows +
        /// 1 row definitions.
        /// </summary>
        private static int totalrows = 2;

        /// <summary>
        /// Gives the chosen lower row 200 px, keeps the other lower row's current height, and
        /// offers row 0 the rest of ParentGrid. Example: parent 800 with row 2 at 150; expanding
        /// row 1 leaves 800 - 350 = 450 for row 0.
        /// </summary>
        public static void ExpandOne(Grid ParentGrid, Grid MainGrid, int RowToExpand)
        {
            double[] newrow = new double[5] { 0, 0, 0, 0, 0 };
            double otherrowssum = 0;

            for (int x = 1; x <= totalrows; x++)
            {
                if (x == RowToExpand) { newrow[x] = 200; } else { newrow[x] = MainGrid.RowDefinitions[x].ActualHeight; }
                otherrowssum += newrow[x];

            }

            var newrow0height = ParentGrid.ActualHeight - otherrowssum;

            // newrow[0] is still 0 here, so row 0 takes the remainder only when the remainder
            // exceeds row 0's MinHeight; otherwise its target stays 0.
            if (newrow[0] + newrow0height > MainGrid.RowDefinitions[0].MinHeight) { newrow[0] = newrow0height; }

            ResizePanel(ParentGrid, MainGrid, newrow);
        }

        /// <summary>
        /// Shrinks the chosen lower row to its MinHeight and gives row 0 everything else, without
        /// comparing against row 0's minimum.
        /// </summary>
        public static void MinimizeRow(Grid ParentGrid, Grid MainGrid, int RowToMinimize)
        {
            double[] newrow = new double[5] { 0, 0, 0, 0, 0 };
            double otherrowssum = 0;


            for (int x = 1; x <= totalrows; x++)
            {
                if (x == RowToMinimize) { newrow[x] = MainGrid.RowDefinitions[x].MinHeight; }
                else { newrow[x] = MainGrid.RowDefinitions[x].ActualHeight; }
                otherrowssum += newrow[x];
            }

            var newrow0height = ParentGrid.ActualHeight - otherrowssum;

            newrow[0] = newrow0height;

            ResizePanel(ParentGrid, MainGrid, newrow);
        }

        /// <summary>
        /// Rows under 60 px are pinned to MinHeight and the leftover parent height is split evenly
        /// among the other rows. Example: parent 900 with rows 500, 40 (min 30) and 300 gives a
        /// total of 830 and a remainder of 70, so the rows become 535, 30 and 335.
        /// </summary>
        public static void SnapToNearest(Grid ParentGrid, Grid MainGrid)
        {
            var countMinimized = 0;
            var nextRow = new double[5] { 0, 0, 0, 0, 0 };
            bool[] wasMinimized = new bool[5] { false, false, false, false, false };
            double totalHeight = 0;

            for (int x = 0; x <= totalrows; x++)
            {
                var y = MainGrid.RowDefinitions[x].ActualHeight;
                if (y >= MainGrid.RowDefinitions[x].MinHeight && y < 60)
                {
                    wasMinimized[x] = true;
                    countMinimized++;
                    nextRow[x] = MainGrid.RowDefinitions[x].MinHeight;
                    totalHeight += MainGrid.RowDefinitions[x].MinHeight;
                }
                else
                {
                    wasMinimized[x] = false;
                    nextRow[x] += MainGrid.RowDefinitions[x].ActualHeight;
                    totalHeight += MainGrid.RowDefinitions[x].ActualHeight;
                }
            }

            var remainingHeight = ParentGrid.ActualHeight - totalHeight;

            var toExpand = remainingHeight / ((totalrows + 1) - countMinimized);
            for (int x = 0; x <= totalrows; x++)
            {
                if (!wasMinimized[x])
                {
                    nextRow[x] += toExpand;

                }

            }
            // Snapping uses the 100 ms animation.
            ResizePanel(ParentGrid, MainGrid, nextRow, true);
        }

        /// <summary>
        /// Gives the chosen panel the parent's rendered height minus the other rows' minimums and
        /// collapses the others to their minimums. Nothing changes if those minimums already exceed
        /// the parent height.
        /// </summary>
        public static void MaximizePanel(Grid ParentGrid, Grid MainGrid, int panel)
        {
            double[] newrow = new double[5] { 0, 0, 0, 0, 0 };
            double otherrowssum = 0;
            for (int x = 0; x <= totalrows; x++)
            {
                if (x != panel) { otherrowssum += MainGrid.RowDefinitions[x].MinHeight; }
            }




            var newpanelheight = ParentGrid.RenderSize.Height - otherrowssum;

            if (newpanelheight < 0) { return; }
            for (int x = 0; x <= totalrows; x++)
            {
                if (x == panel) { newrow[x] = newpanelheight; } else { newrow[x] = MainGrid.RowDefinitions[x].MinHeight; }
            }

            ResizePanel(ParentGrid, MainGrid, newrow);
        }

        /// <summary>
        /// Does the same for row 0 but assigns the heights at once, so there is no animation and
        /// AnimationInProgress is not touched.
        /// </summary>
        public static void MaximizeFirstInstant(Grid ParentGrid, Grid MainGrid)
        {
            double otherrowssum = 0;
            for (int x = 1; x <= totalrows; x++)
            {
                otherrowssum += MainGrid.RowDefinitions[x].MinHeight;
            }

            var newpanelheight = ParentGrid.RenderSize.Height - otherrowssum;

            if (newpanelheight < 0) { return; }
            MainGrid.RowDefinitions[0].Height = new GridLength(newpanelheight, GridUnitType.Pixel);
            for (int x = 1; x <= totalrows; x++)
            {
                MainGrid.RowDefinitions[x].Height = new GridLength(MainGrid.RowDefinitions[x].MinHeight, GridUnitType.Pixel);
            }
        }


        /// <summary>
        /// myrow is indexed from 0 to totalrows. Each row animates from its current ActualHeight,
        /// over 400 ms normally or 100 ms when quick.
        /// </summary>
        public static void ResizePanel(Grid ParentGrid, Grid MainGrid, double[] myrow, bool quick=false)
        {
            Blockers.AnimationInProgress = true;
            Storyboard storyboard = new Storyboard();
            var boundsAnimation = new SineEase();
            boundsAnimation.EasingMode = EasingMode.EaseInOut;

            GridLengthAnimation[] rowanim = new GridLengthAnimation[5];
            for (int x = 0; x <= totalrows; x++)
            {
                rowanim[x] = new GridLengthAnimation();
                rowanim[x].To = new GridLength(myrow[x], GridUnitType.Pixel);
                rowanim[x].From = new GridLength(MainGrid.RowDefinitions[x].ActualHeight, GridUnitType.Pixel);

                if (quick)
                {
                    rowanim[x].Duration = new Duration(TimeSpan.FromMilliseconds(100));
                } else { 
                rowanim[x].Duration = new Duration(TimeSpan.FromMilliseconds(400));
                }
                Storyboard.SetTarget(rowanim[x], MainGrid.RowDefinitions[x]);
                Storyboard.SetTargetProperty(rowanim[x], new PropertyPath(RowDefinition.HeightProperty));
                storyboard.Children.Add(rowanim[x]);


            }

            // FillBehavior.Stop drops the animated values when the storyboard ends. The Completed
            // handler must therefore write the final heights, or the rows would snap back to their
            // previous values.
            storyboard.FillBehavior = FillBehavior.Stop;
            storyboard.Completed += delegate (object? sender, EventArgs e)
            {
                for (int x = 0; x <= totalrows; x++)
                {
                    // A negative target leaves that row at its previous Height.
                    if (myrow[x] >= 0)
                    {
                        MainGrid.RowDefinitions[x].Height = new GridLength(myrow[x], GridUnitType.Pixel);
                    }
                }
                Blockers.AnimationInProgress = false;

            };
            storyboard.Begin();



        }
    }
}
