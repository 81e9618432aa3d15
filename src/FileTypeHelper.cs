/*
 * Sorts file extensions into GeneralFileTypes categories through a dictionary keyed by lowercase
 * extensions without the dot. The dictionary is built on first read of GeneralFileTypesDict, or
 * rebuilt by RePopulateAll. A fixed set of common types goes in first, then the IsPro setting
 * chooses between lists read from Settings.Default and hardcoded lists, and the same branch fills
 * the executable-extension list. Insertion never overwrites, so the first category to claim an
 * extension wins. The predicate methods strip a leading dot and map the category to a yes or no
 * for thumbnails, blacklisting and execution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melratra.Properties;

namespace Melratra
{
    internal static class FileTypeHelper
    {

        private static Dictionary<string, GeneralFileTypes> generalFileTypesDict;
        internal static Dictionary<string, GeneralFileTypes> GeneralFileTypesDict
        {
            get
            {
                if (generalFileTypesDict == null)
                {
                    RePopulateAll();
                }
                return generalFileTypesDict;
            }
        }
        internal static void RePopulateAll()
        {
            // The new dictionary is assigned before any Add, because AddCsvValuesToDict writes
            // through GeneralFileTypesDict, whose getter would otherwise call RePopulateAll again.
            // Replacing it also drops every earlier mapping.
            generalFileTypesDict = new Dictionary<string, GeneralFileTypes>();

            // common free types
            string movieKeysCSV = "mkv";
            // The common types go in first and so beat the later hardcoded lists: mkv stays Movie
            // although the video list repeats it, mp3 stays Song rather than Audio, and djvu stays
            // Ebook rather than Image.
            AddCsvValuesToDict(movieKeysCSV, GeneralFileTypes.Movie);
            string songKeysCSV = "mp3";
            AddCsvValuesToDict(songKeysCSV, GeneralFileTypes.Song);
            string ebookKeyCSV = "mobi,djvu";
            AddCsvValuesToDict(ebookKeyCSV, GeneralFileTypes.Ebook);
            string comicKeyCSV = "cbr,cbz";
            AddCsvValuesToDict(comicKeyCSV, GeneralFileTypes.Comic);

            string exeKeyCSV = "exe,msi,msix,dll";
            AddCsvValuesToDict(exeKeyCSV, GeneralFileTypes.Application);

            string linkFileKeyCSV = "lnk";
            AddCsvValuesToDict(linkFileKeyCSV, GeneralFileTypes.Link);

            string pdfKeyCSV = "pdf,ai";
            AddCsvValuesToDict(pdfKeyCSV, GeneralFileTypes.Pdf);

            string messageKeyCSV = "eml,msg";
            AddCsvValuesToDict(messageKeyCSV, GeneralFileTypes.Message);

            string CADKeyCSV = "sldasm,sldblk,slddrw,sldgtolfvt,sldnoevft,sldprt,sldsffvt,sldsym,sldweldfvt";
            AddCsvValuesToDict(CADKeyCSV, GeneralFileTypes.CAD);

            //premium 
            if (Settings.Default.IsPro)
            {
                // In Pro the category lists come from Settings.Default strings instead of the
                // hardcoded ones below.
                PopulateExtensions();
                PopulateExtensionsExecutable();
            }
            else
            {
                // limited license doesn't support metatext or thumbs - hardcode

                string textKeyCSV = "txt,text,md,ini,xml,json,html,htm,config,conf,cfg,srt,sub,ascii,asc,nfo,inf,readme,me,!!!,1st,url";
                AddCsvValuesToDict(textKeyCSV, GeneralFileTypes.Text);

                string videoKeysCSV = "mkv,gif,avi,mp4,mov,hdmov,mk3d,webm,m4v,mp4v,mpv4,3gp,3g2,3gp2,3gpp,wmv,wmv2,wmv3,wtv,wmva,wvc1,h264,h263,h265,divx,mpeg,mpg,m1v,m2v,mp2v,mpv2,vob,evo,asf,ogm,ogv,hevc,m2ts,m2t,mjpeg,mts,mxf,rm";
                AddCsvValuesToDict(videoKeysCSV, GeneralFileTypes.Video);

                string audioKeysCSV = "mp3,wav,aiff,fac,aac,flac,m4a,ape,mka,mpc,opus,oga,tak,wv";
                AddCsvValuesToDict(audioKeysCSV, GeneralFileTypes.Audio);

                // The uppercase entries are lowercased by AddCsvValuesToDict, so "JPG" is stored
                // as the key "jpg".
                string photoKeysCSV = "JPG,JPEG,CR2,CRW,DNG,JXL";
                AddCsvValuesToDict(photoKeysCSV, GeneralFileTypes.Photo);

                string imageKeysCSV = "AAI,ART,ARW,AVS,BPG,BMP,BMP2,BMP3,BRF,CALS,CGM,CIN,CMYK,CMYKA,CUR,CUT,DCM,DCR,DCX,DDS,DIB,DJVU,DOT,DPX,EMF,EPDF,EPI,EPS,EPS2,EPS3,EPSF,EPSI,EPT,EXR,FAX,FIG,FITS,FPX,GPLT,GRAY,HDR,HEIC,HPGL,HRZ,ICO,ISOBRL,ISBRL6,JBIG,JNG,JP2,JPT,J2C,J2K,JXR,MAT,MONO,MNG,M2V,MRW,MTV,NEF,ORF,OTB,P7,PALM,PAM,PBM,PCD,PCDS,PCL,PCX,PEF,PES,PFA,PFB,PFM,PGM,PICON,PICT,PIX,PNG,PNG8,PNG00,PNG24,PNG32,PNG48,PNG64,PNM,PPM,PSB,PSD,PTIF,PWB,RAD,RAF,RGB,RGBA,RGF,RLA,RLE,SCT,SFW,SGI,SID,SUN,SVG,TGA,TIF,TIFF,TIM,UIL,VIFF,VICAR,VBMP,WDP,WEBP,WPG,X,XBM,XCF,XPM,XWD,X3F,YCbCr,YCbCrA,YUV,JFIF,AVIF";
                AddCsvValuesToDict(imageKeysCSV, GeneralFileTypes.Image);

                string documentKeysCSV = "doc,docm,docx,dotm,dotx,xls,xlsx,xlsm,xlsb,xlt,xltm,xppt,pptx,pot,potm,pps,ppsm,ppsx,potx,ppt,pptm,pptx,ott,odt,ods,odp,ott,rtf";
                AddCsvValuesToDict(documentKeysCSV, GeneralFileTypes.Document);

                string archiveKeysCSV = "zip,7z,bzip2,gzip,tar,wim,rar,ar,arj,cab,chm,cpio,cramfs,dmg,ext,fat,gpt,hfs,ihex,img,iso,lzh,lzma,mbr,nsis,ntfs,qcow2,rpm,squashfs,udf,uefi,vdi,vhd,vmdk,wim,xar,z";
                AddCsvValuesToDict(archiveKeysCSV, GeneralFileTypes.Archive);

                // This branch adds to ExecutableExtensionsList without clearing it first, unlike
                // PopulateExtensionsExecutable, so each rebuild adds the three entries again;
                // Contains gives the same answer either way.
                AddCsvValuesToList("bat,ps1,py", ExecutableExtensionsList);
            }
        }

        /// <summary>
        /// The lookup is exact and case-sensitive against lowercase keys without a dot: with the
        /// hardcoded lists "jpg" gives Photo, while "JPG" or ".jpg" gives Unknown. Null, empty and
        /// unmatched input all give Unknown. The first call starts the dictionary build.
        /// </summary>
        public static GeneralFileTypes GetGeneralFileType(string ext)
        {
            if (string.IsNullOrEmpty(ext))
            {
                return GeneralFileTypes.Unknown;
            }
            GeneralFileTypes type;
            if (!GeneralFileTypesDict.TryGetValue(ext, out type))
            {
                type = GeneralFileTypes.Unknown;                
            }
            return type;
        }

        private static void AddCsvValuesToDict(string csv, GeneralFileTypes type)
        {
            // Each key is lowercased, and a key already present is kept, not replaced. A later
            // category therefore cannot take an extension from an earlier one, and repeats inside
            // one list are skipped the same way.
            string lower = csv.ToLower();
            string[] keys = lower.Split(',');
            foreach (var key in keys)
            {
                if (!GeneralFileTypesDict.ContainsKey(key))
                {
                    GeneralFileTypesDict.Add(key, type);
                }
            }
        }
        /// <summary>
        /// Unlike the dictionary version, this adds every key, repeats included.
        /// </summary>
        private static void AddCsvValuesToList(string csv, List<string> list)
        {
            string lower = csv.ToLower();
            string[] keys = lower.Split(',');
            foreach (var key in keys)
            {
                list.Add(key);
            }
        }
        /// <summary>
        /// Strips one leading dot but does not lowercase: ".jpg" becomes "jpg", Photo, true, while
        /// ".JPG" becomes "JPG", Unknown, false. A lone "." becomes empty and gives false.
        /// </summary>
        internal static bool IsExtensionsWithThumb(string ext)
        {
            if (string.IsNullOrEmpty(ext)) return false;
            if (ext[0] == '.')
            {
                ext = ext.Substring(1);
            }
            GeneralFileTypes fileType = GetGeneralFileType(ext);
            if (fileType == GeneralFileTypes.Photo
                || fileType == GeneralFileTypes.Image
                || fileType == GeneralFileTypes.Video
                || fileType == GeneralFileTypes.Movie
                || fileType == GeneralFileTypes.Pdf
                || fileType == GeneralFileTypes.Comic
                || fileType == GeneralFileTypes.Ebook
                || fileType == GeneralFileTypes.Song
                )
            {
                return true;
            }


            return false;
        }
        private static List<string> ExecutableExtensionsList = new List<string>();
        /// <summary>
        /// Unlike the other checks, this one lowercases first, so ".BAT" becomes "bat". A lone "."
        /// is left as is and matches nothing. The list is only filled by RePopulateAll, which first
        /// runs on a read of GeneralFileTypesDict; until then every call returns false.
        /// </summary>
        internal static bool IsExtensionExecutable(string ext)
        {
            if (string.IsNullOrEmpty(ext)) return false;
            ext = ext.ToLower();
            if (ext.Length > 1 && ext.StartsWith("."))
            {
                ext = ext.Substring(1);
            }
            return ExecutableExtensionsList.Contains(ext);
        }

        private static void PopulateExtensionsExecutable()
        {
            // Cleared first so that repeated rebuilds in Pro do not pile up entries.
            ExecutableExtensionsList.Clear();
            AddCsvValuesToList(Settings.Default.ExtensionsExecutable, ExecutableExtensionsList);
        }
        private static void PopulateExtensions()
        {

            // These lists are added after the common types and in this order; an extension already
            // present keeps its earlier category.
            AddCsvValuesToDict(Settings.Default.MetaTextExtensions, GeneralFileTypes.Text);

            AddCsvValuesToDict(Settings.Default.ExtensionsVideo, GeneralFileTypes.Video);
            AddCsvValuesToDict(Settings.Default.ExtensionsAudio, GeneralFileTypes.Audio);

            AddCsvValuesToDict(Settings.Default.ExtensionsPhoto, GeneralFileTypes.Photo);
            AddCsvValuesToDict(Settings.Default.ExtensionsImage, GeneralFileTypes.Image);

            AddCsvValuesToDict(Settings.Default.ExtensionsDocument, GeneralFileTypes.Document);
            AddCsvValuesToDict(Settings.Default.ExtensionsArchive, GeneralFileTypes.Archive);

        }

        /// <summary>
        /// Extensions with no category, plain text, archives and messages qualify. Because Unknown
        /// counts, any extension that misses the lowercase lookup also qualifies: ".PNG" becomes
        /// "PNG", Unknown, true. A lone "." also gives true.
        /// </summary>
        internal static bool IsBlacklistable(string ext)
        {
            if (string.IsNullOrEmpty(ext)) return false;
            if (ext[0] == '.')
            {
                ext = ext.Substring(1);
            }
            GeneralFileTypes fileType = GetGeneralFileType(ext);
            if(fileType == GeneralFileTypes.Unknown
                || fileType == GeneralFileTypes.Text
                || fileType == GeneralFileTypes.Archive
                || fileType == GeneralFileTypes.Message
                )
            {
                return true;
            }
            //Custom extensions:
            if(ext=="dll"){
                return true;
            }
            return false;
        }
    }
}
