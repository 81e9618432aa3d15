/*
 * Writes two small .eml files to one temp path in turn and compares the text
 * EmailHelper.FormatEmailForPreview makes of each. The first is multipart, with a plain text part
 * and a CSV attachment. The second has a single HTML part and no Date header.
 */
using System;
using System.IO;
using Melratra.Helpers;
using Xunit;

namespace Melratra.Tests
{
    /// <summary>
    /// The preview of an .eml file: date, sender, subject, attachments and the body with its
    /// blank lines collapsed.
    /// </summary>
    public class EmailHelperTests
    {
        [Fact]
        public void AnEmlPreviewShowsItsHeadersAttachmentsAndBody()
        {
            string path = Path.Combine(Path.GetTempPath(), "EmailTest-" + Guid.NewGuid().ToString("N") + ".eml");
            File.WriteAllText(path,
                "From: Ann Example <ann@example.com>\r\nTo: bob@example.com\r\nSubject: Quarterly report\r\n" +
                "Date: Tue, 03 Mar 2020 10:00:00 +0000\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"XX\"\r\n\r\n" +
                "--XX\r\nContent-Type: text/plain; charset=utf-8\r\n\r\nHello Bob,\r\n\r\n\r\nSee you.\r\n" +
                "--XX\r\nContent-Type: text/plain; name=\"numbers.csv\"\r\nContent-Disposition: attachment; filename=\"numbers.csv\"\r\n\r\n1,2,3\r\n--XX--\r\n");
            try
            {
                string nl = Environment.NewLine;
                // The Date header is in UTC and the preview shows it in local time with the
                // current culture, so the expected text is built the same way and holds in any
                // time zone.
                string sent = new DateTimeOffset(2020, 3, 3, 10, 0, 0, TimeSpan.Zero).LocalDateTime.ToString();

                // The To header does not appear, and the three line breaks after "Hello Bob,"
                // leave no blank line at all in the body.
                Assert.Equal(
                    sent + nl + "Ann Example <ann@example.com>" + nl + "Quarterly report" + nl + nl + "numbers.csv" + nl + nl + "Hello Bob," + nl + "See you." + nl,
                    EmailHelper.FormatEmailForPreview(path));
            }
            finally
            {
                File.Delete(path);
            }

            // A message with only an HTML part still shows its headers, with no body.
            File.WriteAllText(path,
                "From: Ann Example <ann@example.com>\r\nSubject: Newsletter\r\nMIME-Version: 1.0\r\n" +
                "Content-Type: text/html; charset=utf-8\r\n\r\n<p>Hello</p>\r\n");
            try
            {
                Assert.Contains("Ann Example <ann@example.com>" + Environment.NewLine + "Newsletter" + Environment.NewLine, EmailHelper.FormatEmailForPreview(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
