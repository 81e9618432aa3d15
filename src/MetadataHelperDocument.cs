/*
 * Collects document properties from one shell property set into a FileMetadata for display. The
 * page count is read first and is the only element in summary mode, where it is added
 * right-aligned and only when not blank. Full mode also reads author, characters, editing time,
 * revision and title. It then adds pages (left-aligned), author, title, optional characters and a
 * combined revision, and finally a composite "AuthorTitle". Exceptions are swallowed, leaving
 * whatever was added before the failure.
 */
using Melratra;

namespace Melratra
{
    class MetadataHelperDocument
    {
        public static void GetMeta(string path, FileMetadata fileMetadata, bool requestFullMeta)
        {
            try
            {
                fileMetadata.GeneralFileType = GeneralFileTypes.Document;
                using (Jam.Shell.ShellBrowser def = new Jam.Shell.ShellBrowser(path))
                {
                    var idPages = new Jam.Shell.SHCOLUMNID(new System.Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 14);
                    // The page count is read before the branch because both modes use it, with
                    // different alignment in each.
                    string pages = def.GetColumnText(idPages);
                    if (!requestFullMeta)
                    {
                        if (!string.IsNullOrWhiteSpace(pages))
                        {
                            fileMetadata.Add("Pages", new FileMetadataElement()
                            {
                                Text = pages + "\u200A🗋",
                                MinWidth = MainSettings.MetadataColumnWidth * 1,
                                TextAlign = System.Windows.TextAlignment.Right,
                                SHCOLUMNID = idPages
                            });
                        }
                        return;
                    }

                    var idAuthor = new Jam.Shell.SHCOLUMNID(new System.Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 4);
                    string author = def.GetColumnText(idAuthor);
                    var idCharacters = new Jam.Shell.SHCOLUMNID(new System.Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 16);
                    string characters = def.GetColumnText(idCharacters);
                    var idEditingTime = new Jam.Shell.SHCOLUMNID(new System.Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 10);
                    string editingTime = def.GetColumnText(idEditingTime);
                    var idRevision = new Jam.Shell.SHCOLUMNID(new System.Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 9);
                    string revision = def.GetColumnText(idRevision);
                    var idTitle = new Jam.Shell.SHCOLUMNID(new System.Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"), 2);
                    string title = def.GetColumnText(idTitle);

                    if (!string.IsNullOrWhiteSpace(pages))
                    {
                        fileMetadata.Add("Pages", new FileMetadataElement()
                        {
                            Text = pages + "\u200A🗋",
                            MinWidth = MainSettings.MetadataColumnWidth * 1,
                            TextAlign = System.Windows.TextAlignment.Left,
                            SHCOLUMNID = idPages
                        });
                    }

                    // Author and Title are added even when empty, whereas Pages, Characters and
                    // Revision are added only when they have text. Both are marked
                    // ShouldRenderAlone = false.
                    fileMetadata.Add("Author", new FileMetadataElement()
                    {
                        Text = author,
                        MinWidth = MainSettings.MetadataColumnWidth * 2,
                        TextAlign = System.Windows.TextAlignment.Left,
                        ShouldRenderAlone = false,
                        SHCOLUMNID = idAuthor
                    });

                    fileMetadata.Add("Title", new FileMetadataElement()
                    {
                        Text = title,
                        MinWidth = MainSettings.MetadataColumnWidth * 2,
                        TextAlign = System.Windows.TextAlignment.Left,
                        ShouldRenderAlone = false,
                        SHCOLUMNID = idTitle
                    });

                    if (!string.IsNullOrWhiteSpace(characters))
                    {
                        fileMetadata.Add("Characters", new FileMetadataElement()
                        {
                            Text = characters + " chars",
                            MinWidth = MainSettings.MetadataColumnWidth * 2,
                            TextAlign = System.Windows.TextAlignment.Left,
                            ShouldRenderAlone = false,
                            SHCOLUMNID = idCharacters
                        });
                    }

                    // The editing time only appears attached to a revision. For example, revision
                    // "3" with editing time "00:15:00" gives "Rev 3, Editing 00:15:00", and an
                    // editing time with no revision is dropped.
                    if (!string.IsNullOrWhiteSpace(revision))
                    {
                        revision = "Rev " + revision;
                        if (!string.IsNullOrWhiteSpace(editingTime))
                        {
                            revision = revision + ", Editing " + editingTime;
                        }

                        // Revision and AuthorTitle are the two elements flagged ShowInPreviewPane
                        // = false.
                        fileMetadata.Add("Revision", new FileMetadataElement()
                        {
                            Text = revision,
                            MinWidth = MainSettings.MetadataColumnWidth * 4,
                            TextAlign = System.Windows.TextAlignment.Left,
                            ShouldRenderAlone = false,
                            SHCOLUMNID = idRevision,
                            ShowInPreviewPane = false,
                        });
                    }

                    // The separator appears only when both parts are non-empty: author "Admin"
                    // with title "Notes" gives "Admin - Notes", and an author alone gives "Admin".
                    // The check uses IsNullOrEmpty, so a whitespace-only part still counts as
                    // present.
                    fileMetadata.Add("AuthorTitle", new FileMetadataElement()
                    {
                        Text = (!string.IsNullOrEmpty(author) && !string.IsNullOrEmpty(title)) ? author + " - " + title : author + title,
                        MinWidth = MainSettings.MetadataColumnWidth * 3,
                        TextAlign = System.Windows.TextAlignment.Left,
                        ShowInPreviewPane = false,
                    });
                }
            }
            catch { }
        }
    }
}
