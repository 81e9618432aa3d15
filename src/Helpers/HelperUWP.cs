/*
 * Finds WSL distribution folders under the \\wsl.localhost and \\wsl$ network shares.
 * GetDistrosPaths returns them as FileFolderData, while AddLinuxGroup turns them into PathData
 * entries labelled "Linux" and merges them into the favorites collection. Both start from the same
 * list of seven known folder names. An optional StorageFolder listing of \\wsl$\ adds every folder
 * it finds and removes matched names from that list, so the probe that follows checks only the
 * remaining names. Each remaining name is tried under \\wsl.localhost first and \\wsl$ second.
 */
using Alphaleonis.Win32.Filesystem;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Security.AccessControl;
using System.Threading.Tasks;

namespace Melratra.Helpers
{
    internal class HelperUWP
    {
        /// <summary>
        /// useStorageFolder turns on the StorageFolder listing. Failures there are swallowed so
        /// probing still runs, while a failure during probing ends the loop and returns what was
        /// collected so far.
        /// </summary>
        internal static async Task<List<FileFolderData>> GetDistrosPaths(bool useStorageFolder)
        {
            var dists = new List<FileFolderData>();

            var folders = new List<string>();
            folders.Add("ubuntu");
            folders.Add("debian");
            folders.Add("kali-linux");
            folders.Add("opensuse-42");
            folders.Add("sles12");
            folders.Add("ubuntu-20.04");
            folders.Add("alpine");

            try
            {
                try
                {
                if (useStorageFolder)
                {
                    //Try first with StorageFolder
                    var folder = await global::Windows.Storage.StorageFolder.GetFolderFromPathAsync("\\\\wsl$\\");
                    var subFolders = await folder.GetFoldersAsync();

                    if (subFolders.Count > 0)
                    {
                        var folders2 = await folder.GetFoldersAsync();

                        foreach (var item in folders2)
                        {
                            // Names are compared in lowercase, so a listed "Ubuntu" removes
                            // "ubuntu" from the probe list. Listed folders are added whether or
                            // not they are on the known list.
                            string itemName = item.DisplayName.ToLower();
                            if (folders.Contains(itemName))
                            {
                                folders.Remove(itemName);
                            }
                            // Replacing "$" in the listed path turns \\wsl$\Ubuntu into
                            // \\wsl.localhost\Ubuntu.
                            FileFolderData ffd = new FileFolderData(new DirectoryInfo(item.Path.Replace("$", ".localhost")));
                            ffd.IsFolder = true;
                            dists.Add(ffd);
                        }
                    }
                }
                }
                catch (Exception) { }

                //09/07/2020 Distros must be found manually first. fastest
                foreach (var folder in folders)
                {
                    // A name is added only when enumerating its folder yields at least one entry.
                    if (Directory.EnumerateFileSystemEntries($"\\\\wsl.localhost\\{folder}", DirectoryEnumerationOptions.ContinueOnException | DirectoryEnumerationOptions.LargeCache).Any())
                    {
                        // Only "ubuntu" and "debian" go through ToUpperFirst in the path; the
                        // other names keep the list's lowercase spelling.
                        if(folder.Equals("ubuntu") || folder.Equals("debian"))
                        {
                            dists.Add(cHelperFiles.CreateFFDFromFolderPathWithoutChecking($"\\\\wsl.localhost\\{folder.ToUpperFirst()}"));
                        }
                        else
                        {
                            dists.Add(cHelperFiles.CreateFFDFromFolderPathWithoutChecking($"\\\\wsl.localhost\\{folder}"));
                        }
                    }
                    else if (Directory.EnumerateFileSystemEntries($"\\\\wsl$\\{folder}", DirectoryEnumerationOptions.ContinueOnException | DirectoryEnumerationOptions.LargeCache).Any())
                    {
                        // Reached only when \\wsl.localhost gave no entries for this name, so each
                        // name adds at most one entry.
                        if (folder.Equals("ubuntu") || folder.Equals("debian"))
                        {
                            dists.Add(cHelperFiles.CreateFFDFromFolderPathWithoutChecking($"\\\\wsl$\\{folder.ToUpperFirst()}"));
                        }
                        else
                        {
                            dists.Add(cHelperFiles.CreateFFDFromFolderPathWithoutChecking($"\\\\wsl$\\{folder}"));
                        }
                    }    
                }
            }
            catch (Exception) { }

            return dists;
        }

        /// <summary>
        /// Being async void, this cannot be awaited, and the favorites change happens after the
        /// awaits finish. forceSearch turns on the StorageFolder listing, whose errors are
        /// swallowed.
        /// </summary>
        internal async static void AddLinuxGroup(bool forceSearch = false)
        {
            var pathsToAdd = new List<PathData>();

            var folders = new List<string>();
            folders.Add("ubuntu");
            folders.Add("debian");
            folders.Add("kali-linux");
            folders.Add("opensuse-42");
            folders.Add("sles12");
            folders.Add("ubuntu-20.04");
            folders.Add("alpine");

            if (forceSearch)
            {
                try
                {
                    //Try first with StorageFolder
                    var folder = await global::Windows.Storage.StorageFolder.GetFolderFromPathAsync("\\\\wsl$\\");
                    var subFolders = await folder.GetFoldersAsync();

                    if (subFolders.Count > 0)
                    {
                        var folders2 = await folder.GetFoldersAsync();

                        foreach (var item in folders2)
                        {
                            string itemName = item.DisplayName.ToLower();
                            if (folders.Contains(itemName))
                            {
                                folders.Remove(itemName);
                            }
                            // Unlike GetDistrosPaths, the listed path keeps its \\wsl$ prefix, and
                            // the folder's own display name becomes the label.
                            pathsToAdd.Add(new PathData(item.Path, "Linux", item.DisplayName, FSITypes.Folder));
                        }
                    }
                }
                catch
                {
                }
            }

            foreach (var folder in folders)
            {
                //09/07/2020 not sure if \\wsl$\.. is still needed
                //09/07/2020 distros MUST be found manually first. fastest
                if (cHelperFiles.DirectoryExists($"\\\\wsl.localhost\\{folder}"))
                {
                    // The label is always folder.ToUpperFirst(); only ubuntu and debian also get
                    // that spelling in the path.
                    if (folder.Equals("ubuntu") || folder.Equals("debian"))
                    {
                        pathsToAdd.Add(new PathData($"\\\\wsl.localhost\\{folder.ToUpperFirst()}", "Linux", folder.ToUpperFirst(), FSITypes.Folder));
                    }
                    else
                    {
                        pathsToAdd.Add(new PathData($"\\\\wsl.localhost\\{folder}", "Linux", folder.ToUpperFirst(), FSITypes.Folder));
                    }
                }
                else if (cHelperFiles.DirectoryExists($"\\\\wsl$\\{folder}"))
                {
                    // The \\wsl$ path is tried only when DirectoryExists does not find the
                    // \\wsl.localhost one.
                    if (folder.Equals("ubuntu") || folder.Equals("debian"))
                    {
                        pathsToAdd.Add(new PathData($"\\\\wsl$\\{folder.ToUpperFirst()}", "Linux", folder.ToUpperFirst(), FSITypes.Folder));
                    }
                    else
                    {
                        pathsToAdd.Add(new PathData($"\\\\wsl$\\{folder}", "Linux", folder.ToUpperFirst(), FSITypes.Folder));
                    }
                }
            }

            // New entries are appended, then the collection is rebuilt from a Distinct pass using
            // ComparePaths. Distinct keeps the first occurrence, so favorites already present win
            // over duplicates just found, and the order is kept.
            if (pathsToAdd.Count > 0)
            {
                try
                {
                    FavoritesSingleton.Instance.PathCollection.AddRange(pathsToAdd);
                    var distinctFavs = FavoritesSingleton.Instance.PathCollection.Distinct(new ComparePaths()).ToList();
                    // The collection is cleared through ClearWithoutNotification and refilled with
                    // the deduplicated list; any exception during the merge is swallowed.
                    FavoritesSingleton.Instance.PathCollection.ClearWithoutNotification();
                    FavoritesSingleton.Instance.PathCollection.AddRange(distinctFavs);
                }
                catch { }
            }
        }
    }
}
