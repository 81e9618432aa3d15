/*
 * Toolbar button that shows itself only for file item types listed in SupportedFileItemTypes and
 * collapses otherwise, so an empty list keeps it hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;



namespace Melratra
{
    class SmartToolbarButton : Button
    {
        public List<FileItemType> SupportedFileItemTypes = new List<FileItemType>();

        public void UpdateVisibility(FileItemType FIT)
        {
            if (this.SupportedFileItemTypes.Contains(FIT))
            {
                this.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

    }
}
