using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Melratra
{
    /// <summary>
    /// Reads the FileGroupDescriptor and FileGroupDescriptorW formats of a drop of virtual files
    /// (mail attachments, items of archives and of other programs): the names and attributes of
    /// the items whose contents come in FileContents, index for index.
    /// </summary>
    internal static class FileDescriptorReader
    {
        internal sealed class FileDescriptor
        {
            public string FileName { get; set; }
            public FileAttributes FileAttributes { get; set; }
        }

        // FILEDESCRIPTORA and FILEDESCRIPTORW: 72 bytes of fields, then a name of 260 chars.
        private const int FieldsSize = 72;
        private const int NameLength = 260;
        private const uint FD_ATTRIBUTES = 0x4;

        /// <summary>
        /// The descriptors in the stream, ANSI or Unicode as the size of its records shows.
        /// </summary>
        public static IEnumerable<FileDescriptor> Read(Stream stream)
        {
            if (stream.CanSeek)
                stream.Position = 0;

            var result = new List<FileDescriptor>();
            var reader = new BinaryReader(stream);
            uint count = reader.ReadUInt32();
            if (count == 0)
                return result;

            bool unicode = stream.Length - stream.Position >= count * (long)(FieldsSize + NameLength * 2);
            for (uint i = 0; i < count; i++)
            {
                uint flags = reader.ReadUInt32();
                reader.ReadBytes(16 + 8 + 8); // clsid, sizel, pointl
                uint attributes = reader.ReadUInt32();
                reader.ReadBytes(8 * 3 + 4 + 4); // three file times, size high and low

                string name = unicode
                    ? Encoding.Unicode.GetString(reader.ReadBytes(NameLength * 2))
                    : Encoding.Default.GetString(reader.ReadBytes(NameLength));
                int end = name.IndexOf('\0');
                if (end >= 0)
                    name = name.Substring(0, end);

                result.Add(new FileDescriptor
                {
                    FileName = name,
                    FileAttributes = (flags & FD_ATTRIBUTES) != 0 ? (FileAttributes)attributes : 0
                });
            }
            return result;
        }
    }
}
