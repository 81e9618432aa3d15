/*
 * Declares event data that carries a message, a panel number, a refresh flag and a path, all as
 * plain settable properties with no checks.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using System.Reactive.Linq;
using Alphaleonis.Win32.Filesystem;
using Vanara.Windows.Shell;

namespace Melratra
{
    public class FolderListBoxEventArgs : EventArgs
    {

        public string Message { get; set; }

        public int Panel { get; set; }

        public bool Refresh { get; set; }

        public string Path { get; set; }
    }



}
