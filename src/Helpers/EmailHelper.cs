/*
 * Turns Outlook .msg and MIME .eml files into EmailData records, then uses them to rename saved
 * messages and to build preview text. ReadEmailMessage is the single reader. CreateAsMail calls
 * ParseEMailForFileCreation, which reads without the body and builds a name from the user's naming
 * settings through FormatAsFileName. GetShortenedFileName then fits that name to the destination
 * before the temp file is moved. FormatEmailForPreview reads with the body, which ClearAndTrimBody
 * caps and compacts. Failures are reported through MyEventAggregator, Telemetry or Serilog, and
 * callers see them as null, false or an empty string.
 */
namespace Melratra.Helpers
{
    using MsgReader.Outlook;
    using Melratra.Properties;
    using Serilog;
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    internal class EmailHelper
    {
        /// <summary>
        /// Moves tempfile into destination under a name built from the message, then sets its
        /// creation, write and access times to the sent time. Returns true only when the move
        /// happened and a sent date was present. A parse failure or an existing target leaves
        /// tempfile where it is, and any exception is logged and yields false.
        /// </summary>
        internal static bool CreateAsMail(string tempfile, string destination, string ext)
        {
            try
            {
                string fileName;
                DateTime? lastWriteTime;

                bool r = ParseEMailForFileCreation(tempfile, ext, out fileName, out lastWriteTime);

                if (r)
                {
                    string newfile = GetShortenedFileName(destination, fileName, ext);

                    // The move runs only when the target name is free, so an existing file is not
                    // replaced; a clash is logged with the computed name.
                    if (!cHelperFiles.FileExists(newfile))
                    {
                        Alphaleonis.Win32.Filesystem.File.Move(tempfile, newfile);
                        if (lastWriteTime.HasValue)
                        {
                            DateTime d = lastWriteTime.Value;
                            // All three timestamps get the same sent time, and SetDates skips any
                            // value whose year is 1600 or earlier.
                            DateTimeHelpers.SetDates(newfile, d, d, d);

                            return true;
                        }
                    }
                    else
                    {
                        MyEventAggregator.LogError2(Resources.MSG_E_FileAlreadyExists, fileName);
                    }
                }
            }
            catch (IOException ex)
            {
                MyEventAggregator.LogError2(ex.Message, "");
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Reads without the body but with error reporting on. A null read gives false with both
        /// outputs null; fileName can still be null after a true result when FormatAsFileName
        /// catches an error.
        /// </summary>
        internal static bool ParseEMailForFileCreation(string path, string ext, out string fileName, out DateTime? sentOn)
        {
            var data = ReadEmailMessage(path, ext, false, true);
            if (data != null)
            {
                fileName = EmailHelper.FormatAsFileName(data);
                sentOn = data.SentOn;
                return true;
            }
            fileName = null;
            sentOn = null;
            return false;
        }

        /// <summary>
        /// Returns null for an unrecognised extension, for any exception, or when a branch does not
        /// finish. UnauthorizedAccessException and CryptographicException are swallowed without
        /// logging, even when reportErrors is true.
        /// </summary>
        internal static EmailData ReadEmailMessage(string path, string ext = null, bool readBody = false, bool reportErrors = false)
        {
            EmailData emailData = new EmailData();
            bool success = false;
            try
            {
                // Picks the parser by ext, or otherwise by the path's last three characters
                // compared case-insensitively, so "x.MSG" goes to the Outlook reader; a null ext
                // just falls through to the suffix test.
                if (ext == "msg" || path.EndsWith("msg", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The .msg reader opens the path, passed through cHelperFiles.EnsureLongPath,
                    // for read-only access, and it is disposed before success is set.
                    using (Storage.Message message = new Storage.Message(cHelperFiles.EnsureLongPath(path, false), System.IO.FileAccess.Read))
                    {
                        emailData.SenderName = message.Sender.DisplayName;
                        // SentOn stays null when the message carries no sent time; otherwise it is
                        // converted to local time.
                        emailData.SentOn = message.SentOn?.LocalDateTime;
                        emailData.SenderEmail = message.Sender.Email;
                        emailData.Subject = message.Subject;
                        emailData.AttachmentNames = message.GetAttachmentNames();
                        emailData.AttachmentCount = message.Attachments.Count();

                        // Commas in the .msg names string become line breaks, so both formats list
                        // one attachment per line.
                        if (!string.IsNullOrEmpty(emailData.AttachmentNames))
                        {
                            emailData.AttachmentNames = emailData.AttachmentNames.Replace(",", Environment.NewLine);
                        }
                        if (readBody)
                        {
                            emailData.Body = ClearAndTrimBody(message.BodyText);
                        }

                    }
                    success = true;
                }
                else if (ext == "eml" || path.EndsWith("eml", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The .eml branch opens the file with System.IO.FileInfo, without the
                    // EnsureLongPath step used for .msg.
                    FileInfo emlFileInfo = new FileInfo(path);
                    MsgReader.Mime.Message message = MsgReader.Mime.Message.Load(emlFileInfo);

                    if (message.Headers != null)
                    {
                        DateTime d = message.Headers.DateSent.LocalDateTime;
                        emailData.SentOn = message.Headers.DateSent.LocalDateTime;
                        if (message.Headers.From != null)
                        {
                            emailData.SenderName = message.Headers.From.DisplayName;
                            emailData.SenderEmail = message.Headers.From.Address;
                        }
                    }
                    emailData.Subject = message.Headers.Subject;
                    var attachments = message.Attachments;
                    if (attachments != null)
                    {
                        // Appending to the still-null field yields just the joined names,
                        // separated by Environment.NewLine.
                        emailData.AttachmentNames += string.Join(Environment.NewLine, attachments.Select(a => a.FileName));
                        emailData.AttachmentCount = attachments.Count();
                    }
                    // A message with only an HTML part has no text body to show.
                    if (readBody && message.TextBody != null)
                    {
                        // The part's raw bytes are decoded with Encoding.Default before trimming.
                        string body = Encoding.Default.GetString(message.TextBody.Body);
                        emailData.Body = ClearAndTrimBody(body);
                    }
                    success = true;
                }
            }
            catch (UnauthorizedAccessException)
            { }
            catch (System.Security.Cryptography.CryptographicException) //failed to decrypt
            { }
            catch (Exception ex)
            {
                // Other exceptions are logged and tracked only when reportErrors is set, while the
                // path-length message is raised either way.
                if (reportErrors)
                {
                    MyEventAggregator.LogException(ex);
                    Telemetry.TrackException(ex);
                }
                if (cHelperFiles.IsPathTooLong(path))
                {
                    MyEventAggregator.LogError2(Resources.PathTooLong_TT, "");
                }
            }
            // success is set only at the end of a branch, so a partly filled emailData is not
            // returned after an exception.
            return success ? emailData : null;
        }

        /// <summary>
        /// Trims an email's body to 1024 characters. 
        /// Replaces two or more consecutive NewLines with a single NewLine 
        /// </summary>
        private static string ClearAndTrimBody(string text)
        {
            // Truncation runs before collapsing, so the result can end up shorter than 1024
            // characters.
            if (text.Length > 1024)
            {
                text = text.Substring(0, 1024);
            }
            // Matches runs of two or more line breaks in any style (CRLF, lone CR, lone LF) and
            // replaces each run with one Environment.NewLine; e.g. "a\r\n\r\n\nb" becomes "a",
            // NewLine, "b".
            return Regex.Replace(text, @"(?:\r\n|\r(?!\n)|(?<!\r)\n){2,}", Environment.NewLine);
        }

        /// <summary>
        /// Parses the user's format string into a file name
        /// </summary>
        internal static string FormatAsFileName(EmailData emailData)
        {
            try
            {
                var sentOnFormat = Properties.Settings.Default.SentOnDateFormat;
                var emailNamingFormat = Properties.Settings.Default.EmailNamingFormat;
                StringBuilder sbName = new StringBuilder(emailNamingFormat);

                // Each token is replaced wherever it appears in the format, and a null value such
                // as a missing SentOn removes the token.
                sbName.Replace("$SenderName", emailData.SenderName);
                sbName.Replace("$Subject", emailData.Subject);
                // $SentOn is rendered with the SentOnDateFormat setting as the DateTime format
                // string.
                sbName.Replace("$SentOn", emailData.SentOn?.ToString(sentOnFormat));

                string fileName = cHelperFiles.GetFileNameClean(sbName.ToString());
                // The cleaned name is capped at 240 characters here; GetShortenedFileName shortens
                // it again against the destination path.
                if (fileName.Length > 240)
                {
                    return fileName.Substring(0, 240); //cut it off if it's too long
                }
                else
                {
                    return fileName;
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
                MyEventAggregator.LogException(ex);
            }
            return null;
        }

        /// <summary>
        /// Returns destination combined with name, "." and ext. When LimitFileNameLength is off,
        /// the name is used as it is.
        /// </summary>
        private static string GetShortenedFileName(string destination, string name, string ext)
        {
            //if the name is too long, we shorten it and append the extension
            if (Properties.Settings.Default.LimitFileNameLength) //disabled by the user, will try to copy anyway
            {
                // An EmailNamingMaxLength of 10 or less skips this cut entirely.
                if (Properties.Settings.Default.EmailNamingMaxLength > 10) //set to <10 will be disabled
                {
                    if (name.Length > Properties.Settings.Default.EmailNamingMaxLength)
                    {
                        name = name.Substring(0, Properties.Settings.Default.EmailNamingMaxLength); //cut off the name after the max length..  
                    }
                }
                // The budget is 240 minus the destination, the extension and the dot. For example,
                // a 100-character destination with "msg" gives 136, so a 150-character name is cut
                // to 136 and a message is logged.
                int namesize = 240 - destination.Length - ext.Length - 1; //resize the name for the file's destination path
                if (namesize < name.Length)
                {
                    MyEventAggregator.LogMessage2(Resources.MSG_I_MessageNameWasShortened, "");
                    if (namesize < 10)
                    {
                        // With a 235-character destination the budget is 1, and it is raised to 10
                        // here, so the combined path can go past 240.
                        namesize = 10; //in some cases this can still lead to FileNotFound errors
                    }
                    name = name.Substring(0, Math.Min(namesize, name.Length)); //cut off the name as it's too long
                }
            }
            return Alphaleonis.Win32.Filesystem.Path.Combine(destination, name + "." + ext);
        }

        /// <summary>
        /// Builds the preview in this order: sent time, "name &lt;email&gt;", subject, attachment
        /// names after a blank line when present, then a blank line and the trimmed body.
        /// </summary>
        internal static string FormatEmailForPreview(string path)
        {
            try
            {
                // Errors are not reported here. When the read returns null, the member access
                // below throws and the empty catch turns that into an empty string.
                var emailData = EmailHelper.ReadEmailMessage(path, null, true);
                StringBuilder sb = new StringBuilder();
                if (emailData.SentOn.HasValue)
                {
                    sb.AppendLine(emailData.SentOn.Value.ToString());
                }
                sb.AppendLine(emailData.SenderName + " <" + emailData.SenderEmail + ">");
                sb.AppendLine(emailData.Subject);
                if (!string.IsNullOrEmpty(emailData.AttachmentNames))
                {
                    sb.AppendLine();
                    sb.AppendLine(emailData.AttachmentNames);
                }
                sb.AppendLine();
                sb.AppendLine(emailData.Body);
                return sb.ToString();
            }
            catch
            {
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Plain record filled by ReadEmailMessage; AttachmentNames holds one name per line.
    /// </summary>
    internal class EmailData
    {
        public string SenderName;
        public string SenderEmail;
        public DateTime? SentOn;
        public string Subject;
        public string AttachmentNames;
        public string Body;
        public int AttachmentCount;

        /// <summary>
        /// Based on the names string rather than AttachmentCount.
        /// </summary>
        public bool HasAttachments => !string.IsNullOrEmpty(AttachmentNames);
    }
}
