/*
 * Reads note files and writes new or edited notes, naming each note after the start of its text.
 * Create2Do returns a status message and the written path. On success it deletes an edited note's
 * old file when the note was renamed, and moves its tag to the new path.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Melratra;
using Path = System.IO.Path;

namespace Melratra {
    /// <summary>
    /// Class with todo commands.
    /// </summary>
    class cToDo {
        /// <summary>
        /// Returns an empty string when the file is missing or cannot be read, so an empty note and
        /// a failed read look the same to callers.
        /// </summary>
        public string LoadToDo(string mypath) {
            string t = "";
            if(cHelperFiles.FileExists(mypath)) {
                try {
                    t = File.ReadAllText(mypath);
                } catch {
                    t = "";
                }
            }
            return t;
        }
        public Tuple<string, string> Create2Do(string Location, string Content, string originalFileFullPath) {
            //Ensure folder exists and create the note file
            if (cHelperFiles.DirectoryExists(Location))
            {
                // The name is the first 30 characters of the text, with characters invalid in file
                // names replaced by '_', so "a/b: test" becomes "a_b_ test".
                string fileName = Content.Substring(0, Math.Min(Content.Length, 30));
                string fileContent = Content.Substring(0, Content.Length);
                var invalids = System.IO.Path.GetInvalidFileNameChars();
                foreach (char c in invalids)
                {
                    fileName = fileName.Replace(c, '_');
                }

                string fileNameExtension = ".2do";
                // An edited note keeps the .2dx extension if its old path ends in "2dx"; every
                // other note gets .2do.
                if (!String.IsNullOrWhiteSpace(originalFileFullPath) && originalFileFullPath.EndsWith("2dx"))
                {
                    fileNameExtension = ".2dx";
                }
                string filePathFullName = Location + "\\" + fileName + fileNameExtension;
                // A different existing note with the same name is kept; a number is added to the new name.
                string originalFullPath = String.IsNullOrWhiteSpace(originalFileFullPath) ? "" : Path.GetFullPath(originalFileFullPath);
                string baseFileName = fileName;
                int suffix = 1;
                // The loop stops at once only when the existing file is the note being edited.
                // Editing "Buy milk.2do" overwrites it, while a new "Buy milk" note written beside
                // it becomes "Buy milk (1).2do".
                while (cHelperFiles.FileExists(filePathFullName) && !Path.GetFullPath(filePathFullName).Equals(originalFullPath, StringComparison.OrdinalIgnoreCase))
                {
                    fileName = baseFileName + " (" + suffix++ + ")";
                    filePathFullName = Location + "\\" + fileName + fileNameExtension;
                }

                // Write the file
                try
                {
                    Alphaleonis.Win32.Filesystem.File.WriteAllText(filePathFullName, fileContent);
                    // If the final name differs from the old one (ignoring case), the old file is
                    // removed so that the edit acts as a rename.
                    if (!String.IsNullOrWhiteSpace(originalFileFullPath) && Path.GetFileNameWithoutExtension(originalFileFullPath).Equals(fileName, StringComparison.CurrentCultureIgnoreCase) == false)
                    {
                        File.Delete(originalFileFullPath);
                    }
                    DatabaseSingleton.UpdateTagIfAvailable(originalFileFullPath, filePathFullName);
                    return new("OK", filePathFullName);
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Error creating a note");
                    return new(Melratra.Properties.Resources.MSG_E_AccessDenied, "");
                }
            } else {
                return new(string.Format(Melratra.Properties.Resources.MSG_E_FolderDoesNotExist, Location), "");
            }
        }
    }
}
