/*
 * Declares an empty Grid subclass that adds no members of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Melratra;

internal class FileThumbnail : Grid
{
}
