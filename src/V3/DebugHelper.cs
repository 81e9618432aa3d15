/*
 * Writes a diagnostic text dump about one directory to DebugInfo.txt in the Logs folder under
 * SettingsManager.AllSettingsDir. SaveDirInfoAsText lists the directory in four sections. Two use
 * System.IO (GetFileSystemInfos and GetFiles) and two use the Alphaleonis file system library with
 * long-path options. Each name is followed by its UTF-8 bytes in decimal, and a marker is added
 * when cHelperFiles reports invalid characters. The middle two sections also record formatted
 * attributes. Each section has its own try/catch, so an exception ends only that section and its
 * message is written into the dump. A failure to write the file goes to
 * MyEventAggregator.LogError2 instead of being thrown.
 */
using System;
using System.IO;
using System.Text;


namespace Melratra.V3
{
    class DebugHelper
    {
        /// <summary>
        /// A null path throws at path.ToCharArray, outside every try block, before anything is
        /// written.
        /// </summary>
        internal static void SaveDirInfoAsText(string path)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("------- CTRL+SHIFT+ALT+I PRESSED -------");
            sb.AppendLine(path);

            // Bytes are decimal and space separated; for example 'é' appears as '195 169 ', which
            // shows how non-ASCII characters in the path are encoded.
            string byte_path = "";
            foreach (byte b in Encoding.UTF8.GetBytes(path.ToCharArray()))
            {
                byte_path = byte_path + b.ToString() + " ";
            }

            sb.AppendLine(byte_path);

            // get file system infos
            try
            {
                DirectoryInfo dirinfo = new DirectoryInfo(path);
                // Returns files and subfolders together, so this section is the only System.IO one
                // that lists folders.
                FileSystemInfo[] filesystemenum = dirinfo.GetFileSystemInfos();
                foreach (FileSystemInfo fsi in filesystemenum)
                {
                    string str = string.Empty;
                    str = fsi.Name + ": ";
                    foreach (byte b in Encoding.UTF8.GetBytes(fsi.Name.ToCharArray()))
                    {
                        str = str + b.ToString() + " ";
                    }
                    // The ' invalid' marker flags names that the rename checks elsewhere would
                    // reject.
                    if (cHelperFiles.ContainsInvalidFilenameCharacters(fsi.Name))
                    {
                        str += " invalid";
                    }

                    sb.AppendLine(str);
                }
            }
            catch (Exception ex)
            {
                sb.AppendLine(ex.Message);
            }

            sb.AppendLine("------- GETFILES -------");

            // get files
            try
            {
                DirectoryInfo dirinfo = new DirectoryInfo(path);
                // GetFiles returns files only, so subfolders are absent from this section.
                FileInfo[] filesystemenum = dirinfo.GetFiles();
                foreach (FileInfo fsi in filesystemenum)
                {
                    string str = string.Empty;
                    str = fsi.Name + ": ";
                    foreach (byte b in Encoding.UTF8.GetBytes(fsi.Name.ToCharArray()))
                    {
                        str = str + b.ToString() + " ";
                    }
                    if (cHelperFiles.ContainsInvalidFilenameCharacters(fsi.Name))
                    {
                        str += " invalid";
                    }
                    // The inner try lets an entry whose data can't be built record the exception
                    // text on its own line while the loop goes on.
                    try
                    {
                        var ffd = cHelperFiles.CreateFFDFromPath(fsi.FullName);

                        // Formatted attributes, a newline, then the raw FileAttributes flags, so
                        // each entry takes two lines in the dump.
                        str += "attr: " + cHelper.GetFileAttributesFormatted(ffd.FSI) + Environment.NewLine;
                        str += " " + ffd.FSI.Attributes.ToString();
                    }
                    catch (Exception ex)
                    {
                        str += ex.Message;
                    }

                    sb.AppendLine(str);
                }
            }
            catch (Exception ex)
            {
                sb.AppendLine(ex.Message);
            }


            sb.AppendLine("------- ENUMFILES1 -------");

            // EnumerateFileSystemInfos 1st mode
            try
            {
                // Same listing through the Alphaleonis library with long-path options, so its
                // results can be compared against the System.IO sections above.
                Alphaleonis.Win32.Filesystem.DirectoryInfo dirinfo = new Alphaleonis.Win32.Filesystem.DirectoryInfo(path, Alphaleonis.Win32.Filesystem.PathFormat.LongFullPath);
                var enumerable = dirinfo.EnumerateFileSystemInfos("*",
                  Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.AsLongPath |
                  Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.BasicSearch);
                foreach (var fsi in enumerable)
                {
                    string str = string.Empty;
                    str = fsi.Name + ": ";
                    foreach (byte b in Encoding.UTF8.GetBytes(fsi.Name.ToCharArray()))
                    {
                        str = str + b.ToString() + " ";
                    }
                    if (cHelperFiles.ContainsInvalidFilenameCharacters(fsi.Name))
                    {
                        str += " invalid";
                    }

                    try
                    {
                        var ffd = cHelperFiles.CreateFFDFromPath(fsi.FullName);

                        str += "attr: " + cHelper.GetFileAttributesFormatted(ffd.FSI) + Environment.NewLine;
                        str += " " + ffd.FSI.Attributes.ToString();
                    }
                    catch (Exception ex)
                    {
                        str += ex.Message;
                    }
                    sb.AppendLine(str);
                }
            }
            catch (Exception ex)
            {
                sb.AppendLine(ex.Message);
            }

            sb.AppendLine("------- ENUMFILES2 -------");

            // EnumerateFileSystemEntries 2nd mode
            try
            {
                // Yields full path strings rather than info objects, so this section has no
                // attributes and no invalid-name marker.
                var enumerable2 = Alphaleonis.Win32.Filesystem.Directory.EnumerateFileSystemEntries(path, 
                    Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.AsLongPath, Alphaleonis.Win32.Filesystem.PathFormat.LongFullPath);
                foreach (var entry in enumerable2)
                {
                    string str = entry;
                    str += ": ";
                    // str already ends with ': ' here, so each byte list ends with 58 32, the
                    // bytes of that separator.
                    foreach (byte b in Encoding.UTF8.GetBytes(str.ToCharArray()))
                    {
                        str = str + b.ToString() + " ";
                    }
                    sb.AppendLine(str);
                }
            }
            catch (Exception ex)
            {
                sb.AppendLine(ex.Message);
            }



            // WriteAllText replaces any earlier dump; a missing Logs folder makes it throw, and
            // the catch below reports that.
            var filename = Path.Combine(SettingsManager.AllSettingsDir, "Logs", "DebugInfo.txt");
            try
            {
                System.IO.File.WriteAllText(filename, sb.ToString());
            }
            catch (Exception ex)
            {
                MyEventAggregator.LogError2(ex.Message, "");
            }
        }
    }
}
