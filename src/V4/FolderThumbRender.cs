/*
 * Builds 256×256 folder thumbnails by drawing preview images over a folder background. The two
 * backgrounds are static, shared by every call and loaded on first read. Each comes from a PNG in
 * the resources directory when one exists, otherwise from the packed application image. When the
 * local-thumbs setting is off, the plain one comes from the system folder icon instead. Render
 * places one, two or four previews (the four-cell grid is handled by Render4), RenderAsIcons lists
 * small icons with file names, and RenderOLD draws one bitmap full width plus four copies; each
 * rasterises a DrawingVisual at 96 dpi.
 */
using Melratra.Helpers;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Imaging;
using Alphaleonis.Win32.Filesystem;
using System;

namespace Melratra.V4
{
    class FolderThumbRender
    {
        /// <summary>
        /// Cached plain background used by RenderAsIcons and RenderOLD; it stays null until the
        /// first read of FolderThumbDefault.
        /// </summary>
        private static BitmapSource folderThumbDefault;
        public static BitmapSource FolderThumbDefault
        {
            get
            {
                if (folderThumbDefault == null)
                {
                    // The setting decides the source only on the first load; changing it later has
                    // no effect until the cache is set back to null.
                    if (Melratra.Properties.Settings.Default.UseLocalThumbsDb)
                    {
                        string DestinationPath = ResourcesHelper.EnsureResourcesDir("MainFolderThumbnail");
                        var filename = Path.Combine(DestinationPath, "FolderThumbDefault.png");

                        BitmapImage udi = new BitmapImage();
                        udi.BeginInit();

                        // A PNG on disk in the resources directory takes precedence over the image
                        // packed into the application.
                        if (cHelperFiles.FileExists(filename))
                        {
                            udi.UriSource = new Uri(filename);
                        }
                        else
                        {
                            // explicitly use resource, thumb is unused                       
                            udi.UriSource = new Uri("pack://application:,,,/Melratra;component/Images/FolderThumbDefault.png", UriKind.Absolute);
                        }

                        // OnLoad decodes the whole image during EndInit, so the file is not held
                        // open afterwards; Freeze makes the bitmap immutable so it can be shared
                        // across threads.
                        udi.CacheOption = BitmapCacheOption.OnLoad;
                        udi.EndInit(); udi.Freeze();
                        folderThumbDefault = udi;
                    }
                    else
                    {
                        // without explicit call to get folder icon, sometimes it doesn't appear
                        folderThumbDefault = SystemIconsHelper.GetSystemIcon(4, true);
                    }
                }
                return folderThumbDefault;
            }
            set
            {
                // Assigning null makes the next read load the image again from disk, the resource
                // or the system icon.
                folderThumbDefault = value;
            }
        }

        /// <summary>
        /// Cached inner background drawn under every layout in Render; unlike the plain one, it
        /// never depends on the local-thumbs setting.
        /// </summary>
        private static BitmapSource folderThumbDefaultInside;
        public static BitmapSource FolderThumbDefaultInside
        {
            get
            {
                if (folderThumbDefaultInside == null)
                {
                    // with frame, because can be common to all types:
                    string DestinationPath = ResourcesHelper.EnsureResourcesDir("MainFolderThumbnail");
                    var filename = Path.Combine(DestinationPath, "FolderThumbDefaultInside.png");

                    BitmapImage udi = new BitmapImage();
                    udi.BeginInit();

                    if (cHelperFiles.FileExists(filename))
                    {
                        udi.UriSource = new Uri(filename);
                    }
                    else
                    {
                        // explicitly use resource, thumb is unused                       
                        udi.UriSource = new Uri("pack://application:,,,/Melratra;component/Images/FolderThumbDefaultInside.png", UriKind.Absolute);
                    }

                    udi.CacheOption = BitmapCacheOption.OnLoad;
                    udi.EndInit(); udi.Freeze();
                    // Goes through the property setter, which only stores the value in the backing
                    // field.
                    FolderThumbDefaultInside = udi;
                }
                return folderThumbDefaultInside;
            }
            set
            {
                folderThumbDefaultInside = value;
            }

        }

        /// <summary>
        /// Composes a 256×256 folder thumbnail. images needs at least one entry, because the first
        /// is always drawn. One image or style Single always gives the single layout. Two images, or
        /// a two-image style, gives a split layout. Everything else gives four cells.
        /// </summary>
        internal static BitmapSource Render(BitmapSource[] images, FolderThumbStyles folderThumbStyle)
        {

            DrawingVisual visual = new DrawingVisual();

            using (DrawingContext context = visual.RenderOpen())
            {
                // Drawn at its own pixel size from the origin; the 256×256 target keeps only its
                // top-left 256×256 pixels.
                context.DrawImage(FolderThumbDefaultInside, new Rect(0,0,FolderThumbDefaultInside.PixelWidth, FolderThumbDefaultInside.PixelHeight));

                // first item used as preview in any case
                var brush = new ImageBrush(images[0])
                {
                    Stretch = Stretch.UniformToFill,
                    AlignmentY = AlignmentY.Center
                };


                // The image count is tested before the style, so a single image uses this layout
                // whatever the style. Two images with any style other than Single reach the split
                // branch, and a two-image style with three or more images draws only the first
                // two.
                if (images.Length == 1 || folderThumbStyle == FolderThumbStyles.Single)
                {
                    // one - just draw the first:
                    context.DrawRectangle(brush, null, new Rect(24, 68, 208, 132));
                }
                else if (images.Length == 2 || folderThumbStyle == FolderThumbStyles.TwoVertical || folderThumbStyle == FolderThumbStyles.TwoHorizontal)
                {
                    // two  
                    if (folderThumbStyle == FolderThumbStyles.TwoVertical)
                    {
                        // Vertical split: the 208×132 preview area becomes two 64-pixel rows at y
                        // 68 and y 136, with a 4-pixel gap between them.
                        context.DrawRectangle(brush, null, new Rect(24, 68, 208, 64));
                    }
                    else
                    {
                        // Every split that is not TwoVertical is drawn side by side: two 102-pixel
                        // columns at x 24 and x 130, which also leaves a 4-pixel gap.
                        context.DrawRectangle(brush, null, new Rect(24, 68, 102, 132));
                    }

                    var brush2 = new ImageBrush(images[1])
                    {
                        Stretch = Stretch.UniformToFill,
                        AlignmentY = AlignmentY.Center
                    };

                    if (folderThumbStyle == FolderThumbStyles.TwoVertical)
                    {
                        context.DrawRectangle(brush2, null, new Rect(24, 136, 208, 64)); // no 132/68 odd/even correction, image rendering issues
                    }
                    else
                    {
                        context.DrawRectangle(brush2, null, new Rect(130, 68, 102, 132)); // always on right for two
                    }
                }
                else
                {
                    // 4-piece prev drawn by default
                    Render4(context, images, false);
                }
            }

            // 256×256 at 96 dpi means one device-independent unit equals one pixel, so the
            // rectangles above are pixel positions.
            var bitmap = new RenderTargetBitmap(256, 256, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return bitmap;
        }

        /// <summary>
        /// Lays out up to the first four images in a 2×2 grid inside the same area as the single
        /// preview. Null entries leave their cell empty. With fit false each image fills its cell
        /// and is cropped; with fit true it keeps its aspect ratio.
        /// </summary>
        private static void Render4(DrawingContext context, BitmapSource[] images, bool fit)
        {
            Thickness margin = new Thickness(24, 68, 24, 56);
            double spacing = 4;
            int targetWidth = 256;
            // Width of a cell: (256 − 24 − 24 − 4) / 2 = 102.
            double itemWidth = (targetWidth - margin.Left - margin.Right - spacing) / 2;
            // Height of a cell: (256 − 68 − 56 − 4) / 2 = 64, using the same 256 because the
            // canvas is square.
            double itemHeight = (targetWidth - margin.Top - margin.Bottom - spacing) / 2;

            // image sizes
            var sizes = new double[4];
            // Stores width divided by height for each image; this value is only used when fit is
            // true.
            for (int i = 0; i < images.Length && i < sizes.Length; i++)
            {
                if (images[i] != null)
                    sizes[i] = (double)images[i].PixelWidth / (double)images[i].PixelHeight;
            }

            // images
            for (int i = 0; i < images.Length && i < sizes.Length; i++)
            {
                if (images[i] != null)
                {
                    // Index to cell: 0 and 1 form the top row and 2 and 3 the bottom row. Index 3,
                    // for example, starts at x = 102 + 4 + 24 = 130 and y = 64 + 4 + 68 = 136.
                    int row = i / 2;
                    int col = i % 2;
                    if (fit)
                    {
                        // A landscape or square image fills the cell width and is top-aligned. For
                        // a ratio of 2 its height is min(64, 102 / 2) = 51.
                        if (sizes[i] >= 1)
                        {
                            var l = col * (itemWidth + spacing) + margin.Left;
                            var t = row * (itemHeight + spacing) + margin.Top;
                            context.DrawImage(images[i], new Rect(l, t, itemWidth, Math.Min(itemHeight, itemWidth / sizes[i])));
                        }
                        else
                        {
                            // A portrait image fills the cell height and is centred horizontally.
                            // For a ratio of 0.5 it is 32 wide, offset by (102 − 32) / 2 = 35.
                            var l = col * (itemWidth + spacing) + margin.Left + (itemWidth - itemHeight * sizes[i]) / 2;
                            var t = row * (itemHeight + spacing) + margin.Top;
                            context.DrawImage(images[i], new Rect(l, t, itemHeight * sizes[i], itemHeight));
                        }
                    }
                    else
                    {
                        var brush = new ImageBrush(images[i])
                        {
                            Stretch = Stretch.UniformToFill,
                            AlignmentY = AlignmentY.Center
                        };

                        var l = col * (itemWidth + spacing) + margin.Left;
                        var t = row * (itemHeight + spacing) + margin.Top;
                        context.DrawRectangle(brush, null, new Rect(l, t, itemWidth, itemHeight));
                    }
                }
            }
        }

        /// <summary>
        /// Draws the plain background and then one row per image: a 36×36 icon with its file name
        /// beside it. Rows are 40 pixels apart starting at y 82, so rows 0–3 sit at 82, 122, 162
        /// and 202, and a fifth row at 242 is cut off by the 256-pixel canvas.
        /// </summary>
        internal static BitmapSource RenderAsIcons(BitmapSource[] images, string[] filenames)
        {
            DrawingVisual visual = new DrawingVisual();

            using (DrawingContext context = visual.RenderOpen())
            {
                context.DrawImage(FolderThumbDefault, new Rect(0, 0, FolderThumbDefault.PixelWidth, FolderThumbDefault.PixelHeight));
     

                for (int i = 0; i < images.Length; i++)
                {
                    // Stops at the first null, so later images are ignored even if present;
                    // filenames needs an entry for each image drawn.
                    if (images[i] == null)
                    {
                        break;
                    }

                    var brush = new ImageBrush(images[i])
                    {
                        Stretch = Stretch.Fill,
                        AlignmentX = AlignmentX.Center,
                        AlignmentY = AlignmentY.Center
                    };

                    // Stretch.Fill forces every icon into the 36×36 square whatever its shape.
                    context.DrawRectangle(brush, null, new Rect(24, 82+(i*40), 36, 36));
                    // draw text filename
                    FormattedText text = new FormattedText(filenames[i], System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, MainSettings.Instance.TextTypeface, 26, Brushes.Black, null, TextFormattingMode.Ideal, MainSettings.Instance.PixelsPerDip);
                    // Text starts at x 64 and may use at most 168 pixels, so it ends at 232, the
                    // same 24-pixel right margin as the previews; longer names are cut to one line
                    // with an ellipsis.
                    text.MaxTextWidth = 168;
                    text.MaxLineCount = 1;
                    text.Trimming = TextTrimming.CharacterEllipsis;
                    context.DrawText(text, new System.Windows.Point(64, 82 + (i * 40)));
                }
            }

            var bitmap = new RenderTargetBitmap(256, 256, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return bitmap;
        }

        // deprecated old render model, with preview full width
        internal static BitmapSource RenderOLD(BitmapSource bitmap)
        {
            int targetWidth = 256;
            // always 4 parts

            BitmapSource[] images = new BitmapSource[4];
            // All four cells hold the same bitmap, so the grid shows four copies of it.
            for (int i = 0; i < images.Length; i++)
            {
                images[i] = bitmap;
            }

            DrawingVisual visual = new DrawingVisual();

            // image sizes
            var sizes = new double[4];
            for (int i = 0; i < sizes.Length; i++)
            {
                sizes[i] = (double)images[i].PixelWidth / (double)images[i].PixelHeight;
            }

            using (DrawingContext context = visual.RenderOpen())
            {
                context.DrawImage(FolderThumbDefault, new Rect(0, 0, FolderThumbDefault.PixelWidth, FolderThumbDefault.PixelHeight));

                // first item fit
                var brush = new ImageBrush(images[0])
                {
                    TileMode = TileMode.None,
                    Stretch = Stretch.UniformToFill,
                    AlignmentY = AlignmentY.Top
                };

                // The whole image first fills the 208×132 preview area, top-aligned, inside a
                // rounded rectangle with a 1-pixel black border.
                context.DrawRoundedRectangle(
                    brush, new Pen(Brushes.Black, 1),
                    new Rect(24, 68, 208, 132), 4, 4);

                Thickness margin = new Thickness(24, 68, 24, 56);
                double spacing = 5;
                // With 5-pixel spacing, each cell is (256 − 48 − 5) / 2 = 101.5 wide and (256 −
                // 124 − 5) / 2 = 63.5 high.
                double itemWidth = (targetWidth - margin.Left - margin.Right - spacing) / 2;
                double itemHeight = (targetWidth - margin.Top - margin.Bottom - spacing) / 2;

                // images
                for (int i = 0; i < images.Length; i++)
                {
                    if (images[i] != null)
                    {
                        int row = i / 2;
                        int col = i % 2;
                        if (sizes[i] >= 1)
                        {
                            var l = (col) * (itemWidth + spacing) + margin.Left;
                            // A landscape image is centred vertically. For a ratio of 2 it is
                            // 50.75 high and offset by (63.5 − 50.75) / 2 = 6.375.
                            var t = (row) * (itemHeight + spacing) + margin.Top + (itemHeight - itemWidth / sizes[i]) / 2;
                            context.DrawImage(images[i], new Rect(l, t, itemWidth, itemWidth / sizes[i]));
                        }
                        else
                        {
                            // A portrait image is centred horizontally in its cell, using the same
                            // arithmetic as the fit branch of Render4.
                            var l = (col) * (itemWidth + spacing) + margin.Left + (itemWidth - itemHeight * sizes[i]) / 2;
                            var t = (row) * (itemHeight + spacing) + margin.Top;
                            context.DrawImage(images[i], new Rect(l, t, itemHeight * sizes[i], itemHeight));
                        }
                    }
                }
            }

            var bitmap2 = new RenderTargetBitmap(256, 256, 96, 96, PixelFormats.Pbgra32);
            bitmap2.Render(visual);
            return bitmap2;
        }
    }
}
