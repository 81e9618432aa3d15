// Stands in for Jam.Shell.SHCOLUMNID (Jam shell components): a shell column, that is a Windows
// property key (format ID and property ID), with the named columns the program reads.
using System;
using Vanara.PInvoke;

namespace Jam.Shell
{
    public struct SHCOLUMNID
    {
        private static readonly Guid SummaryInformation = new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9");
        private static readonly Guid AudioSummaryInformation = new Guid("64440490-4C8B-11D1-8B70-080036B11A03");
        private static readonly Guid MusicInformation = new Guid("56A3372E-CE9C-11D2-9F0E-006097C686F6");

        /// <summary>System.Media.Duration.</summary>
        public static readonly SHCOLUMNID ShellColumnAudioLength = new SHCOLUMNID(AudioSummaryInformation, 3);
        /// <summary>System.Audio.EncodingBitrate.</summary>
        public static readonly SHCOLUMNID ShellColumnAudioBitrate = new SHCOLUMNID(AudioSummaryInformation, 4);
        /// <summary>System.Music.AlbumTitle.</summary>
        public static readonly SHCOLUMNID ShellColumnMusicAlbum = new SHCOLUMNID(MusicInformation, 4);
        /// <summary>System.Media.Year.</summary>
        public static readonly SHCOLUMNID ShellColumnMusicYear = new SHCOLUMNID(MusicInformation, 5);
        /// <summary>System.Music.TrackNumber.</summary>
        public static readonly SHCOLUMNID ShellColumnMusicTitlenumber = new SHCOLUMNID(MusicInformation, 7);
        /// <summary>System.Author.</summary>
        public static readonly SHCOLUMNID ShellColumnSummaryAuthors = new SHCOLUMNID(SummaryInformation, 4);
        /// <summary>System.Title.</summary>
        public static readonly SHCOLUMNID ShellColumnSummaryTitle = new SHCOLUMNID(SummaryInformation, 2);

        private readonly Guid formatId;
        private readonly int propertyId;

        public SHCOLUMNID(Guid formatId, int propertyId)
        {
            this.formatId = formatId;
            this.propertyId = propertyId;
        }

        internal Ole32.PROPERTYKEY Key => new Ole32.PROPERTYKEY(formatId, (uint)propertyId);

        /// <summary>
        /// "{format ID} property ID", one text per column.
        /// </summary>
        public override string ToString()
        {
            return formatId.ToString("B").ToUpperInvariant() + " " + propertyId;
        }
    }
}
