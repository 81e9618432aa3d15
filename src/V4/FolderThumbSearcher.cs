/*
 * Builds a folder's preview image from the files inside it. GetThumbsForFolder works out how many
 * thumbnails the configured style needs, GetFileThumbsFromDir walks the folder collecting them
 * through GetFileThumbnailFromStorageOrExtract, and the bitmaps go to FolderThumbRender. Each
 * file's thumbnail is first looked up in the ThumbsDb 256 collection and reused if its stored
 * timestamp is current; otherwise it is extracted by a type-specific route and stored back. When
 * no thumbnail is found and GetListOfFilesForThumbs is set, the shell icons and names of up to
 * three files are rendered instead.
 */
using Melratra.Properties;
using Microsoft.ApplicationInsights;
using Serilog;
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace Melratra.V4
{
    class FolderThumbSearcher
    {
        internal static BitmapSource GetThumbsForFolder(string folderPath)
        {
            // Any style not matched below keeps one thumbnail; the two-picture styles ask for 2
            // and FourFill for 4.
            int count = 1;
            if ((MainSettings.FolderThumbStyle == FolderThumbStyles.TwoVertical) || (MainSettings.FolderThumbStyle == FolderThumbStyles.TwoHorizontal)) count = 2;
            else if ((MainSettings.FolderThumbStyle == FolderThumbStyles.FourFill) || (MainSettings.FolderThumbStyle == FolderThumbStyles.FourFill)) count = 4;

            BitmapSource[] bitmaps = GetFileThumbsFromDir(folderPath, count);
            // A non-empty array may hold fewer bitmaps than count, for example one image in a
            // folder when FourFill wants four, and the renderer receives whatever was found.
            if (bitmaps.Length > 0) return FolderThumbRender.Render(bitmaps, MainSettings.FolderThumbStyle);
            else if (MainSettings.GetListOfFilesForThumbs)
            {
                bitmaps = GetFileIconsFromDir(folderPath, 3, out string[] filenames);
                // Slots are filled in order from index 0, so an empty first slot means no file in
                // the folder produced a shell icon.
                if (bitmaps[0] == null) return null;
                else return FolderThumbRender.RenderAsIcons(bitmaps, filenames);
            }
            else return null;

        }

        /// <summary>
        /// Returns up to count bitmaps, or an empty array rather than null when none were produced.
        /// </summary>
        private static BitmapSource[] GetFileThumbsFromDir(string folderPath, int count)
        {
            List<BitmapSource> bitmaps = new List<BitmapSource>();
            int c = 0;
            // Caps the scan: max drops once per file that does not end the loop, so after the
            // tenth file it reaches -1 and the loop stops even if fewer than count thumbnails were
            // found.
            int max = 9;
            // Files only, without recursion into subfolders.
            foreach (string file in Alphaleonis.Win32.Filesystem.Directory.EnumerateFiles(folderPath, DirectoryEnumerationOptions.Files | DirectoryEnumerationOptions.ContinueOnException))
            {
                BitmapSource bitmap = GetFileThumbnailFromStorageOrExtract(file);
                if (bitmap != null)
                {
                    c++;
                    bitmaps.Add(bitmap);
                    if (c == count) break;
                }
                max--;
                if (max < 0) break;
            }
            if (bitmaps.Count > 0) return bitmaps.ToArray();
            else return new BitmapSource[] { };
        }

        /// <summary>
        /// Returns an array of exactly count slots filled from the front, with filenames aligned by
        /// index; unused slots stay null. Unlike the thumbnail scan, the number of files examined
        /// is not capped.
        /// </summary>
        private static BitmapSource[] GetFileIconsFromDir(string folderPath, int count, out string[] filenames)
        {
            BitmapSource[] bitmaps = new BitmapSource[count];
            filenames = new string[count];
            int c = 0;
            foreach (string file in Alphaleonis.Win32.Filesystem.Directory.EnumerateFiles(folderPath, DirectoryEnumerationOptions.Files | DirectoryEnumerationOptions.ContinueOnException))
            {
                string ext = Alphaleonis.Win32.Filesystem.Path.GetExtension(file);
                // The icon is requested by extension alone, so files of the same type yield the
                // same icon.
                BitmapSource bitmap = cIcon2.GetShellIconAsBitmapSource(ext, Alphaleonis.Win32.Filesystem.Shell32.FileAttributes.Icon, false, true, false);
                if (bitmap != null)
                {
                    filenames[c] = Alphaleonis.Win32.Filesystem.Path.GetFileName(file);
                    bitmaps[c++] = bitmap;
                    if (c == count) break;
                }
            }
            return bitmaps;

        }

        /// <summary>
        /// Returns null for extensions without thumbnails, when extraction yields nothing, or on
        /// any caught exception; the catch blocks differ only in whether the error is logged or
        /// sent to telemetry.
        /// </summary>
        private static BitmapSource GetFileThumbnailFromStorageOrExtract(string FullPath)
        {
            try
            {
                string ext = Alphaleonis.Win32.Filesystem.Path.GetExtension(FullPath).ToLowerInvariant();
                if (!FileTypeHelper.IsExtensionsWithThumb(ext)) return null;

                FFDData data = ThumbsDb.Instance.GetThumbFromDb(FullPath, 256);
                if (data != null)
                {
                    if (data.Thumb != null)
                    {
                        DateTime modif = Alphaleonis.Win32.Filesystem.File.GetLastWriteTime(FullPath);
                        // A cached thumb is reused when its stored ticks are no more than 30000
                        // ticks (3 ms) older than the file's last write time; any later edit
                        // forces re-extraction.
                        if ((data.T >= modif.Ticks -30000) ) return data.Thumb;
                    }
                }

                BitmapSource bitmap = null;
                if (ext.Equals(".max", StringComparison.OrdinalIgnoreCase))
                {
                    // The shell thumbnail is cropped at 512, which still passes the 512-pixel
                    // limit that StoreThumbInDb applies.
                    bitmap = cShellThumb.GetThumbnailCropped(FullPath, 512);
                }
                else if (ext.Equals(".pdf", StringComparison.OrdinalIgnoreCase) || ext.Equals(".ai", StringComparison.OrdinalIgnoreCase))
                {
                    FileMetadata metadata = new FileMetadata() { GeneralFileType = GeneralFileTypes.Pdf };
                    bitmap = PdfimumViewer.GetPdfThumbAndMeta(metadata, FullPath,256);
                }
                else
                {
                    bool gotUpscaled;
                    bitmap = ThumbnailPreloader.GetThumbnailWithoutCaching2(FullPath, 256u, out gotUpscaled);
                }

                if (bitmap != null)
                {
                    DateTime modif = Alphaleonis.Win32.Filesystem.File.GetLastWriteTime(FullPath);
                    // Stored in the 256 collection with the current last-write ticks, which is
                    // what the freshness check above compares against on the next call.
                    ThumbsDb.Instance.StoreThumbInDb(FullPath, bitmap, 256, modif.Ticks, false);
                    return bitmap;
                }
            }
            catch (ArgumentException ex)
            {
                Log.Error(ex.Message);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error(ex.Message);
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
            return null;

        }

    }
}
