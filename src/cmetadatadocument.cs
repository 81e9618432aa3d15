/*
 * Holds a document's display-ready text fields, which UtilMetadataDocument.GetMeta fills from
 * shell properties and MetadataDocumentBlock draws.
 */
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Windows.Threading;
using static Melratra.UtilMetadataDocument;
using System.Media;
using System.Windows.Controls.Primitives;
using System.CodeDom;

namespace Melratra
{
    public class cMetadataDocument
    {
        public string Author { get; set; }
        public string Characters { get; set; }
        /// <summary>
        /// Page count text, with " Pages" appended only when it is not blank.
        /// </summary>
        public string Pages { get; set; }
        public string Details { get; set; }
        public string Title { get; set; }

    }

}
