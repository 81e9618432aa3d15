/*
 * Adds entries for application, shortcut and CAD files to a FileMetadata collection, choosing
 * which ones by the GeneralFileTypes value passed in. Application and Link columns are read from a
 * ShellBrowser opened on the path. CAD values come from ColumnPropertiesHelper after that browser
 * has been disposed. Short mode keeps a single entry for application and CAD files, and any
 * exception leaves whatever was added before it.
 */
using System;
using Jam.Shell;
using System.Windows;

namespace Melratra
{
    internal class MetadataHelperOther
    {
        public static void GetMeta(string path, FileMetadata fileMetadata, GeneralFileTypes filetype, bool requestFullMeta)
        {
            try
            {
                fileMetadata.GeneralFileType = filetype;
                // The browser is opened for every file type, including CAD and types with no
                // branch below.
                using (var browser = new ShellBrowser(path))
                {
                    if (filetype == GeneralFileTypes.Application)
                    {
                        SHCOLUMNID SHCOLUMNID_ProductVersion = new SHCOLUMNID(new Guid("0CEF7D53-FA64-11D1-A203-0000F81FEDEE"), 4);

                        // Short mode shows the product version right-aligned at one width and
                        // returns; full mode shows it left-aligned at two widths.
                        if (!requestFullMeta)
                        {
                            fileMetadata.Add("ProductVersion", new FileMetadataElement {Text = browser.GetColumnText(SHCOLUMNID_ProductVersion, false), MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = TextAlignment.Right, SHCOLUMNID = SHCOLUMNID_ProductVersion});
                            return;
                        }

                        fileMetadata.Add("ProductVersion", new FileMetadataElement {Text = browser.GetColumnText(SHCOLUMNID_ProductVersion, false), MinWidth = MainSettings.MetadataColumnWidth * 2.0, TextAlign = TextAlignment.Left, SHCOLUMNID = SHCOLUMNID_ProductVersion});

                        SHCOLUMNID SHCOLUMNID_Author = new SHCOLUMNID(new Guid("d0a04f0a-462a-48a4-bb2f-3706e88dbd7d"), 100);
                        string author = browser.GetColumnText(SHCOLUMNID_Author, false);
                        // When the first author column is empty, SHCOLUMNID_Author is reassigned,
                        // so the Author element below carries the second column id while its Text
                        // is still the empty author.
                        if (string.IsNullOrEmpty(author))
                        {
                            SHCOLUMNID_Author = new SHCOLUMNID(new Guid("841e4f90-ff59-4d16-8947-e81bbffab36d"), 2);
                            string authorTest = browser.GetColumnText(SHCOLUMNID_Author, false);
                        }
                        fileMetadata.Add("Author", new FileMetadataElement {Text = author, MinWidth = MainSettings.MetadataColumnWidth * 1, TextAlign = TextAlignment.Left, ShouldRenderAlone = false, SHCOLUMNID = SHCOLUMNID_Author});

                        SHCOLUMNID SHCOLUMNID_ProductName = new SHCOLUMNID(new Guid("0CEF7D53-FA64-11D1-A203-0000F81FEDEE"), 7);
                        string productName = browser.GetColumnText(SHCOLUMNID_ProductName, false);
                        fileMetadata.Add("ProductName", new FileMetadataElement {Text = productName, MinWidth = MainSettings.MetadataColumnWidth * 2.0, TextAlign = TextAlignment.Left, ShouldRenderAlone = false, SHCOLUMNID = SHCOLUMNID_ProductName});

                        // The " - " separator appears only when both parts have text: "A" and "P"
                        // give "A - P", while an empty author gives just "P".
                        fileMetadata.Add("AuthorProductName", new FileMetadataElement {Text = author + (!string.IsNullOrEmpty(author) && !string.IsNullOrEmpty(productName) ? " - " : "") + productName, MinWidth = MainSettings.MetadataColumnWidth * 2.0, TextAlign = TextAlignment.Left, ShowInPreviewPane = false});
                    }
                    else if (filetype == GeneralFileTypes.Link)
                    {
                        SHCOLUMNID SHCOLUMNID_TargetParsingPath2 = new SHCOLUMNID(new Guid("B9B4B3FC-2B51-4A42-B5D8-324146AFCF25"), 2);
                        SHCOLUMNID SHCOLUMNID_TargetParsingPath = new SHCOLUMNID(new Guid("436F2667-14E2-4FEB-B30A-146C53B5B674"), 100);
                        // The two target columns are joined with one space, so the text is " "
                        // when both are empty.
                        fileMetadata.Add("TargetParsingPath", new FileMetadataElement {Text = browser.GetColumnText(SHCOLUMNID_TargetParsingPath2, false) + " " + browser.GetColumnText(SHCOLUMNID_TargetParsingPath, false), MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = TextAlignment.Left});

                    }
                }

                // Runs after the using block, and only for CAD files, reading properties by name
                // from the path.
                if (filetype == GeneralFileTypes.CAD)
                {
                    if (!requestFullMeta)
                    {
                        string description0 = ColumnPropertiesHelper.GetColumnProperty(path, "Solidworks.Document.Description");
                        // In short mode an empty description adds nothing.
                        if (!string.IsNullOrEmpty(description0))
                            fileMetadata.Add("Description", new FileMetadataElement {Text = description0, MinWidth = MainSettings.MetadataColumnWidth * 1, TextAlign = TextAlignment.Left});
                        return;
                    }

                    string description = ColumnPropertiesHelper.GetColumnProperty(path, "Solidworks.Document.Description");
                    string status = ColumnPropertiesHelper.GetColumnProperty(path, "System.OfflineStatus");
                    string availability = ColumnPropertiesHelper.GetColumnProperty(path, "System.OfflineAvailability");
                    // Status and availability are appended only when a description exists, each
                    // after " | ", e.g. "Bracket | Online | Always".
                    if (!string.IsNullOrEmpty(description))
                        fileMetadata.Add("Description", new FileMetadataElement {Text = description + (!string.IsNullOrEmpty(status) ? " | " + status : "") + (!string.IsNullOrEmpty(availability) ? " | " + availability : "")
                            , MinWidth = MainSettings.MetadataColumnWidth * 2, TextAlign = TextAlignment.Left});
                }
            }
            catch
            { }
        }
    }
}
