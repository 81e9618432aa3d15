/*
 * Holds a view name and a bitmap thumbnail as two settable properties, with no logic of its own.
 */
using System.Windows;
using static System.Windows.DependencyProperty;
using static System.Windows.FrameworkPropertyMetadataOptions;
using Melratra.Views;

namespace Melratra;

internal class FileViewDesignData
{
    public string ViewName { get; set; }
    public System.Windows.Media.Imaging.BitmapSource Thumbnail { get; set; }
}
