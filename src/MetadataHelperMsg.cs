/*
 * Reads an email file through EmailHelper.ReadEmailMessage and adds message entries to a
 * FileMetadata collection. In short mode it adds only an attachment count, and in full mode the
 * body or a sender-and-subject line, followed by the sender and subject. A null message or any
 * exception leaves only the Message type set.
 */
using Melratra.Helpers;

namespace Melratra
{
    class MetadataHelperMsg
    {
        public static void GetMeta(string path, string fileType, FileMetadata fileMetadata, bool requestFullMeta)
        {
            try
            {
                fileMetadata.GeneralFileType = GeneralFileTypes.Message;
                var email = EmailHelper.ReadEmailMessage(path, fileType, true, false);
                if (email == null) return;

                // Example: 3 attachments give "3", a hair space, a document glyph and two spaces;
                // no attachments give "".
                string attachmentCount = email.AttachmentCount > 0 ? email.AttachmentCount + "\u200A🗋  " : "";
                if (!requestFullMeta)
                {
                    if (email.AttachmentCount > 0)
                        fileMetadata.Add("AttachmentsCount", new FileMetadataElement {Text = attachmentCount, MinWidth = MainSettings.MetadataColumnWidth * 0.5, TextAlign = System.Windows.TextAlignment.Right});
                    return;
                }

                string body = email.Body;
                // A non-empty body is shown multiline at three column widths; otherwise a
                // one-width fallback like "[Sender] - Subject" is used.
                if (!string.IsNullOrEmpty(body))
                    fileMetadata.Add("EmailBody", new FileMetadataElement {Text = body, MinWidth = MainSettings.MetadataColumnWidth * 3, TextAlign = System.Windows.TextAlignment.Left, Multiline = true, ShowInPreviewPane = false});
                else
                    fileMetadata.Add("EmailBody", new FileMetadataElement {Text = "[" + email.SenderName + "] - " + email.Subject, MinWidth = MainSettings.MetadataColumnWidth * 1, TextAlign = System.Windows.TextAlignment.Left, ShowInPreviewPane = false});

                if (requestFullMeta)
                {
                    fileMetadata.Add("SenderName", new FileMetadataElement {Text = (email.SenderName), MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = System.Windows.TextAlignment.Left});
                    fileMetadata.Add("Subject", new FileMetadataElement {Text = (email.Subject), MinWidth = MainSettings.MetadataColumnWidth * 1.0, TextAlign = System.Windows.TextAlignment.Left});
                }
            }
            catch { }
        }
    }
}
