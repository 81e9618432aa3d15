/*
 * Reads Office document properties through the Windows shell and turns them into the display
 * strings of a cMetadataDocument. isMetadataSupported filters by extension. GetMeta opens a
 * ShellBrowser on the path and reads author, page count, character count, edit time, revision and
 * title by property key. It then appends unit labels and builds the Details line from the revision
 * and edit time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.Interop;
using Jam.Shell;


namespace Melratra
{
    internal static class UtilMetadataDocument
    {
        /// <summary>
        /// Matched exactly and case-sensitively against the extension without its dot: "docx"
        /// passes, but "DOCX" and ".docx" do not.
        /// </summary>
        static string[] MetadataSuportedFormatsArray = { "doc", "xls", "docx", "xlsx"  };

        public static Boolean isMetadataSupported(String FileType)
        {
            if (Array.IndexOf(MetadataSuportedFormatsArray, FileType) > -1)
                return true;

            return false;
        }


        public static cMetadataDocument GetMeta(String mypath)
        {
            cMetadataDocument info = new cMetadataDocument();
            info.Author = "";
            info.Characters = "";
            info.Details = "";
            info.Title = "";
            String exifEditColumnText;
            String exifRevColumnText;

            try
            {
                // The browser is disposed as soon as all six properties are read, before any
                // formatting.
                using (ShellBrowser browser = new ShellBrowser(mypath))
                {
                    // PKEY_Author
                    var exifAuthor = new SHCOLUMNID(new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 4);
                    info.Author = browser.GetColumnText(exifAuthor, false);

                    // PKEY_Document_PageCount
                    var exifPages = new SHCOLUMNID(new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 14);
                    info.Pages = browser.GetColumnText(exifPages, false);

                    // PKEY_Document_CharCount
                    var exifCharacters = new SHCOLUMNID(new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 16);
                    info.Characters = browser.GetColumnText(exifCharacters, false);

                    // PKEY_Document_EditTime
                    var exifEdit = new SHCOLUMNID(new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 10);
                    exifEditColumnText = browser.GetColumnText(exifEdit, false);

                    // PKEY_Document_RevisionNumber
                    var exifRev = new SHCOLUMNID(new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 9);
                    exifRevColumnText = browser.GetColumnText(exifRev, false);

                    // PKEY_Title
                    SHCOLUMNID exifTitle = new SHCOLUMNID(new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 2);
                    info.Title = browser.GetColumnText(exifTitle, false);
                }
            }
            catch
            {
                // Any shell failure returns null rather than a partial record, so callers must
                // handle null.
                return null;
            }

            // Labels are added only to non-blank values: "12" becomes "12 Pages".
            if (!String.IsNullOrWhiteSpace(info.Pages))
                info.Pages += " Pages";

            if (!String.IsNullOrWhiteSpace(info.Characters))
                info.Characters += " Characters";

            // Details stays empty without a revision even if an edit time exists; with both it
            // reads "Rev 3, Editing " followed by the edit time text.
            if (!String.IsNullOrWhiteSpace(exifRevColumnText))
            {
                info.Details = "Rev " + exifRevColumnText;
                if (!String.IsNullOrWhiteSpace(exifEditColumnText))
                    info.Details += ", Editing " + exifEditColumnText;
            }
            return info;
        }


    }

}
