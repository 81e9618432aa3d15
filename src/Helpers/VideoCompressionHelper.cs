/*
 * Turns a GUID string into a short codec or format name through one fixed switch, and reports a
 * GUID it cannot match. The argument is upper-cased before matching, so hex letters may arrive in
 * either case, but the braces and hyphens must sit exactly where the labels have them. An
 * unmatched or null argument yields an empty string. On the first such miss the raw argument goes
 * to Telemetry under "CODEC Missing", and the static codecSent flag then keeps later misses from
 * being reported.
 */
namespace Melratra.Helpers {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class VideoCompressionHelper.
    /// </summary>
    internal class VideoCompressionHelper {
        /// <summary>
        /// Shared by every call, since both it and the method are static. It starts false and is
        /// set to true in the default branch, and nothing here sets it back. After any lookup has
        /// missed, later misses return an empty string without sending an event.
        /// </summary>
        private static bool codecSent;

        /// <summary>
        /// Gets the codec from unique identifier.
        /// https://superuser.com/questions/1244459/an-encoder-for-4-68mb-encoder-7e0a9e19-8cb1-4856-8f17-7f091fef48f5
        /// </summary>
        /// <param name="guid">The unique identifier.</param>
        /// <returns>System.String.</returns>
        internal static string GetCodecFromGuid(string guid) {
            // Stays empty unless a case assigns it, so the empty string is the result for null,
            // malformed and unknown input alike; the return value does not tell these apart.
            string codec = "";
            // The null-conditional call turns a null argument into a null switch value, which
            // equals no label, so it falls to default instead of throwing. Upper-casing makes
            // "{34363248-0000-0010-8000-00aa00389b71}" match the first label and return "H264".
            // Every label is written with upper-case hex, so a label added in lower case could
            // never match. A GUID without braces, such as "34363248-0000-0010-8000-00AA00389B71",
            // matches nothing and returns an empty string.
            switch (guid?.ToUpperInvariant()) {
                // Three different labels give "H264": this one, the next one, and the one just
                // after "X264". Nearby labels return the separate names "H264_ES", "X264" and,
                // further down, "H264_bis", and an equality test against "H264" matches none of
                // those.
                case "{34363248-0000-0010-8000-00AA00389B71}":
                    codec = "H264";
                    break;
                case "{34363268-0000-0010-8000-00AA00389B71}":
                    codec = "H264";
                    break;
                case "{3F40F4F0-5622-4FF8-B6D8-A17A584BEE5E}":
                    codec = "H264_ES";
                    break;
                case "{34363258-0000-0010-8000-00AA00389B71}":
                    codec = "X264";
                    break;
                case "{34363278-0000-0010-8000-00AA00389B71}":
                    codec = "H264";
                    break;
                case "{43564548-0000-0010-8000-00AA00389B71}":
                    codec = "H265";
                    break;
                // From here most names come in pairs, one upper-case and one lower-case, each from
                // its own label, as "VSSH" here and "vssh" next. The returned string keeps the
                // case of its entry, so code that should treat a pair as one codec has to compare
                // ignoring case.
                case "{48535356-0000-0010-8000-00AA00389B71}":
                    codec = "VSSH";
                    break;
                case "{68737376-0000-0010-8000-00AA00389B71}":
                    codec = "vssh";
                    break;
                case "{43564144-0000-0010-8000-00AA00389B71}":
                    codec = "DAVC";
                    break;
                case "{63766164-0000-0010-8000-00AA00389B71}":
                    codec = "davc";
                    break;
                case "{43564150-0000-0010-8000-00AA00389B71}":
                    codec = "PAVC";
                    break;
                case "{63766170-0000-0010-8000-00AA00389B71}":
                    codec = "pavc";
                    break;
                case "{31435641-0000-0010-8000-00AA00389B71}":
                    codec = "AVC1";
                    break;
                case "{31637661-0000-0010-8000-00AA00389B71}":
                    codec = "avc1";
                    break;
                // This label and several below lack the "-0000-0010-8000-00AA00389B71" ending that
                // most labels share; the switch compares the whole string, so that ending carries
                // no special meaning here.
                case "{8D2D71CB-243F-45E3-B2D8-5FD7967EC09B}":
                    codec = "H264_bis";
                    break;
                case "{31564C46-0000-0010-8000-00AA00389B71}":
                    codec = "FLV1";
                    break;
                case "{31766C66-0000-0010-8000-00AA00389B71}":
                    codec = "flv1";
                    break;
                case "{34564C46-0000-0010-8000-00AA00389B71}":
                    codec = "FLV4";
                    break;
                case "{34766C66-0000-0010-8000-00AA00389B71}":
                    codec = "flv4";
                    break;
                // Input "{46365056-0000-0010-8000-00AA00389B71}" returns "VP6F". The lower-case
                // "vp6f" comes only from the next label, whose first group differs, because
                // matching changes the case of the argument and never the case of the result.
                case "{46365056-0000-0010-8000-00AA00389B71}":
                    codec = "VP6F";
                    break;
                case "{66367076-0000-0010-8000-00AA00389B71}":
                    codec = "vp6f";
                    break;
                case "{30355056-0000-0010-8000-00AA00389B71}":
                    codec = "VP50";
                    break;
                case "{30357076-0000-0010-8000-00AA00389B71}":
                    codec = "vp50";
                    break;
                case "{30365056-0000-0010-8000-00AA00389B71}":
                    codec = "VP60";
                    break;
                case "{30367076-0000-0010-8000-00AA00389B71}":
                    codec = "vp60";
                    break;
                case "{31365056-0000-0010-8000-00AA00389B71}":
                    codec = "VP61";
                    break;
                case "{31367076-0000-0010-8000-00AA00389B71}":
                    codec = "vp61";
                    break;
                case "{32365056-0000-0010-8000-00AA00389B71}":
                    codec = "VP62";
                    break;
                case "{32367076-0000-0010-8000-00AA00389B71}":
                    codec = "vp62";
                    break;
                case "{41365056-0000-0010-8000-00AA00389B71}":
                    codec = "VP6A";
                    break;
                case "{61367076-0000-0010-8000-00AA00389B71}":
                    codec = "vp6a";
                    break;
                case "{30385056-0000-0010-8000-00AA00389B71}":
                    codec = "VP80";
                    break;
                case "{44495658-0000-0010-8000-00AA00389B71}":
                    codec = "XVID";
                    break;
                case "{64697678-0000-0010-8000-00AA00389B71}":
                    codec = "xvid";
                    break;
                // Returns "XVIX", a different name from "XVID" two labels up, so an equality check
                // against "XVID" does not match it, even when ignoring case.
                case "{58495658-0000-0010-8000-00AA00389B71}":
                    codec = "XVIX";
                    break;
                case "{78697678-0000-0010-8000-00AA00389B71}":
                    codec = "xvix";
                    break;
                case "{30355844-0000-0010-8000-00AA00389B71}":
                    codec = "DX50";
                    break;
                case "{30357864-0000-0010-8000-00AA00389B71}":
                    codec = "dx50";
                    break;
                case "{58564944-0000-0010-8000-00AA00389B71}":
                    codec = "DIVX";
                    break;
                case "{78766964-0000-0010-8000-00AA00389B71}":
                    codec = "divx";
                    break;
                case "{31564D57-0000-0010-8000-00AA00389B71}":
                    codec = "WMV1";
                    break;
                case "{31766D77-0000-0010-8000-00AA00389B71}":
                    codec = "wmv1";
                    break;
                case "{32564D57-0000-0010-8000-00AA00389B71}":
                    codec = "WMV2";
                    break;
                case "{32766D77-0000-0010-8000-00AA00389B71}":
                    codec = "wmv2";
                    break;
                case "{33564D57-0000-0010-8000-00AA00389B71}":
                    codec = "WMV3";
                    break;
                case "{33766D77-0000-0010-8000-00AA00389B71}":
                    codec = "wmv3";
                    break;
                // Results vary in length, from three characters ("PCM", "AAC") to seventeen
                // ("MPEG1AudioPayload"), so callers cannot assume a four-character name.
                case "{E06D8026-DB46-11CF-B4D1-00805F6CBBEA}":
                    codec = "MPEG2";
                    break;
                case "{33564944-0000-0010-8000-00AA00389B71}":
                    codec = "DIV3";
                    break;
                case "{33766964-0000-0010-8000-00AA00389B71}":
                    codec = "div3";
                    break;
                case "{33585644-0000-0010-8000-00AA00389B71}":
                    codec = "DVX3";
                    break;
                case "{33787664-0000-0010-8000-00AA00389B71}":
                    codec = "dvx3";
                    break;
                case "{3334504D-0000-0010-8000-00AA00389B71}":
                    codec = "MP43";
                    break;
                case "{3334706D-0000-0010-8000-00AA00389B71}":
                    codec = "mp43";
                    break;
                case "{314C4F43-0000-0010-8000-00AA00389B71}":
                    codec = "COL1";
                    break;
                case "{316C6F63-0000-0010-8000-00AA00389B71}":
                    codec = "col1";
                    break;
                // Label order does not matter. C# requires every case label to be distinct, so a
                // GUID can match at most one entry, and adding a duplicate label is a compile
                // error.
                case "{34564944-0000-0010-8000-00AA00389B71}":
                    codec = "DIV4";
                    break;
                case "{34766964-0000-0010-8000-00AA00389B71}":
                    codec = "div4";
                    break;
                case "{35564944-0000-0010-8000-00AA00389B71}":
                    codec = "DIV5";
                    break;
                case "{35766964-0000-0010-8000-00AA00389B71}":
                    codec = "div5";
                    break;
                case "{36564944-0000-0010-8000-00AA00389B71}":
                    codec = "DIV6";
                    break;
                case "{36766964-0000-0010-8000-00AA00389B71}":
                    codec = "div6";
                    break;
                case "{31345041-0000-0010-8000-00AA00389B71}":
                    codec = "AP41";
                    break;
                case "{31347061-0000-0010-8000-00AA00389B71}":
                    codec = "ap41";
                    break;
                case "{3347504D-0000-0010-8000-00AA00389B71}":
                    codec = "MPG3";
                    break;
                case "{3367706D-0000-0010-8000-00AA00389B71}":
                    codec = "mpg3";
                    break;
                case "{32564944-0000-0010-8000-00AA00389B71}":
                    codec = "DIV2";
                    break;
                case "{32766964-0000-0010-8000-00AA00389B71}":
                    codec = "div2";
                    break;
                case "{3234504D-0000-0010-8000-00AA00389B71}":
                    codec = "MP42";
                    break;
                case "{3234706D-0000-0010-8000-00AA00389B71}":
                    codec = "mp42";
                    break;
                case "{3447504D-0000-0010-8000-00AA00389B71}":
                    codec = "MPG4";
                    break;
                case "{3467706D-0000-0010-8000-00AA00389B71}":
                    codec = "mpg4";
                    break;
                case "{31564944-0000-0010-8000-00AA00389B71}":
                    codec = "DIV1";
                    break;
                case "{31766964-0000-0010-8000-00AA00389B71}":
                    codec = "div1";
                    break;
                case "{3134504D-0000-0010-8000-00AA00389B71}":
                    codec = "MP41";
                    break;
                case "{3134706D-0000-0010-8000-00AA00389B71}":
                    codec = "mp41";
                    break;
                case "{56564D41-0000-0010-8000-00AA00389B71}":
                    codec = "AMVV";
                    break;
                case "{33515653-0000-0010-8000-00AA00389B71}":
                    codec = "SVQ3";
                    break;
                case "{31515653-0000-0010-8000-00AA00389B71}":
                    codec = "SVQ1";
                    break;
                // These three labels return three distinct names, "H263", "h263" and "S263". Only
                // the first two form an upper/lower pair, so a case-insensitive comparison with
                // "H263" still misses "S263".
                case "{33363248-0000-0010-8000-00AA00389B71}":
                    codec = "H263";
                    break;
                case "{33363268-0000-0010-8000-00AA00389B71}":
                    codec = "h263";
                    break;
                case "{33363273-0000-0010-8000-00AA00389B71}":
                    codec = "S263";
                    break;
                // The "RV" names from here to "RV41" each have a single upper-case entry and no
                // lower-case partner.
                case "{30315652-0000-0010-8000-00AA00389B71}":
                    codec = "RV10";
                    break;
                case "{30325652-0000-0010-8000-00AA00389B71}":
                    codec = "RV20";
                    break;
                case "{30335652-0000-0010-8000-00AA00389B71}":
                    codec = "RV30";
                    break;
                case "{30345652-0000-0010-8000-00AA00389B71}":
                    codec = "RV40";
                    break;
                case "{31345652-0000-0010-8000-00AA00389B71}":
                    codec = "RV41";
                    break;
                // Returns a six-character name, and the next label returns "theora", so the
                // upper/lower pairing also holds for names longer than four characters.
                case "{4F454854-0000-0010-8000-00AA00389B71}":
                    codec = "THEORA";
                    break;
                case "{6F656874-0000-0010-8000-00AA00389B71}":
                    codec = "theora";
                    break;
                case "{31435657-0000-0010-8000-00AA00389B71}":
                    codec = "WVC1";
                    break;
                case "{31637677-0000-0010-8000-00AA00389B71}":
                    codec = "wvc1";
                    break;
                case "{5634504D-0000-0010-8000-00AA00389B71}":
                    codec = "MP4V";
                    break;
                case "{7634706D-0000-0010-8000-00AA00389B71}":
                    codec = "mp4v";
                    break;
                case "{3273346D-0000-0010-8000-00AA00389B71}":
                    codec = "M4S2";
                    break;
                case "{5334504D-0000-0010-8000-00AA00389B71}":
                    codec = "MP4S";
                    break;
                case "{7334706D-0000-0010-8000-00AA00389B71}":
                    codec = "mp4s";
                    break;
                case "{31564933-0000-0010-8000-00AA00389B71}":
                    codec = "3IV1";
                    break;
                case "{31766933-0000-0010-8000-00AA00389B71}":
                    codec = "3iv1";
                    break;
                case "{32564933-0000-0010-8000-00AA00389B71}":
                    codec = "3IV2";
                    break;
                case "{32766933-0000-0010-8000-00AA00389B71}":
                    codec = "3iv2";
                    break;
                case "{58564933-0000-0010-8000-00AA00389B71}":
                    codec = "3IVX";
                    break;
                case "{78766933-0000-0010-8000-00AA00389B71}":
                    codec = "3ivx";
                    break;
                case "{305A4C42-0000-0010-8000-00AA00389B71}":
                    codec = "BLZ0";
                    break;
                case "{307A6C62-0000-0010-8000-00AA00389B71}":
                    codec = "blz0";
                    break;
                case "{56344D44-0000-0010-8000-00AA00389B71}":
                    codec = "DM4V";
                    break;
                case "{76346D64-0000-0010-8000-00AA00389B71}":
                    codec = "dm4v";
                    break;
                case "{53444646-0000-0010-8000-00AA00389B71}":
                    codec = "FFDS";
                    break;
                case "{73646666-0000-0010-8000-00AA00389B71}":
                    codec = "ffds";
                    break;
                case "{57465646-0000-0010-8000-00AA00389B71}":
                    codec = "FVFW";
                    break;
                case "{77667666-0000-0010-8000-00AA00389B71}":
                    codec = "fvfw";
                    break;
                case "{4D475844-0000-0010-8000-00AA00389B71}":
                    codec = "DXGM";
                    break;
                case "{6D677864-0000-0010-8000-00AA00389B71}":
                    codec = "dxgm";
                    break;
                case "{34504D46-0000-0010-8000-00AA00389B71}":
                    codec = "FMP4";
                    break;
                case "{34706D66-0000-0010-8000-00AA00389B71}":
                    codec = "fmp4";
                    break;
                case "{34584448-0000-0010-8000-00AA00389B71}":
                    codec = "HDX4";
                    break;
                case "{34786468-0000-0010-8000-00AA00389B71}":
                    codec = "hdx4";
                    break;
                case "{34504D4C-0000-0010-8000-00AA00389B71}":
                    codec = "LMP4";
                    break;
                case "{34706D6C-0000-0010-8000-00AA00389B71}":
                    codec = "lmp4";
                    break;
                case "{4749444E-0000-0010-8000-00AA00389B71}":
                    codec = "NDIG";
                    break;
                case "{6769646E-0000-0010-8000-00AA00389B71}":
                    codec = "ndig";
                    break;
                case "{34504D52-0000-0010-8000-00AA00389B71}":
                    codec = "RMP4";
                    break;
                case "{34706D72-0000-0010-8000-00AA00389B71}":
                    codec = "rmp4";
                    break;
                case "{34504D53-0000-0010-8000-00AA00389B71}":
                    codec = "SMP4";
                    break;
                case "{34706D73-0000-0010-8000-00AA00389B71}":
                    codec = "smp4";
                    break;
                case "{47444553-0000-0010-8000-00AA00389B71}":
                    codec = "SEDG";
                    break;
                case "{67646573-0000-0010-8000-00AA00389B71}":
                    codec = "sedg";
                    break;
                case "{34504D55-0000-0010-8000-00AA00389B71}":
                    codec = "UMP4";
                    break;
                case "{34706D75-0000-0010-8000-00AA00389B71}":
                    codec = "ump4";
                    break;
                case "{46315657-0000-0010-8000-00AA00389B71}":
                    codec = "WV1F";
                    break;
                case "{66317677-0000-0010-8000-00AA00389B71}":
                    codec = "wv1f";
                    break;
                // These three labels return names that are not four-letter codes ("FFDShow",
                // "VMR9", "VMR7") and use GUIDs without the common ending; they go through the
                // same exact comparison.
                case "{04FE9017-F873-410E-871E-AB91661A4EF7}":
                    codec = "FFDShow";
                    break;
                case "{51B4ABF3-748F-4E3B-A276-C828330E926A}":
                    codec = "VMR9";
                    break;
                case "{B87BEB7B-8D29-423F-AE4D-6582C10175AC}":
                    codec = "VMR7";
                    break;
                // From here the names include "PCM", "MP3", "AAC" and underscored forms such as
                // "DOLBY_AC3"; nothing in the returned string marks which group of labels produced
                // it.
                case "{00000001-0000-0010-8000-00AA00389B71}":
                    codec = "PCM";
                    break;
                case "{00000055-0000-0010-8000-00AA00389B71}":
                    codec = "MP3";
                    break;
                case "{00000050-0000-0010-8000-00AA00389B71}":
                    codec = "MPEG1AudioPayload";
                    break;
                case "{E436EB81-524F-11CE-9F53-0020AF0BA770}":
                    codec = "MPEG1Payload";
                    break;
                case "{E06D802B-DB46-11CF-B4D1-00805F6CBBEA}":
                    codec = "MPEG2_AUDIO";
                    break;
                case "{E06D802C-DB46-11CF-B4D1-00805F6CBBEA}":
                    codec = "DOLBY_AC3";
                    break;
                case "{A7FB87AF-2D02-42FB-A4D4-05CD93843BDD}":
                    codec = "DOLBY_DDPLUS";
                    break;
                case "{EB27CEC4-163E-4CA3-8B74-8E25F91B517E}":
                    codec = "DOLBY_TRUEHD";
                    break;
                // Separate labels give "WAVE_DOLBY_AC3" here and "DOLBY_AC3" above, and likewise
                // "WAVE_DTS" and "DTS". A caller that means either form must check both names,
                // since an equality test on "DTS" misses "WAVE_DTS".
                case "{00002000-0000-0010-8000-00AA00389B71}":
                    codec = "WAVE_DOLBY_AC3";
                    break;
                case "{E06D8033-DB46-11CF-B4D1-00805F6CBBEA}":
                    codec = "DTS";
                    break;
                case "{00002001-0000-0010-8000-00AA00389B71}":
                    codec = "WAVE_DTS";
                    break;
                case "{E06D8032-DB46-11CF-B4D1-00805F6CBBEA}":
                    codec = "DVD_LPCM_AUDIO";
                    break;
                case "{949F97FD-56F6-4527-B4AE-DDEB375AB80F}":
                    codec = "HDMV_LPCM_AUDIO";
                    break;
                case "{000000FF-0000-0010-8000-00AA00389B71}":
                    codec = "AAC";
                    break;
                case "{4134504D-0000-0010-8000-00AA00389B71}":
                    codec = "MP4A";
                    break;
                case "{6134706D-0000-0010-8000-00AA00389B71}":
                    codec = "mp4a";
                    break;
                case "{000000FE-0000-0010-8000-00AA00389B71}":
                    codec = "AMR";
                    break;
                case "{726D6173-0000-0010-8000-00AA00389B71}":
                    codec = "SAMR";
                    break;
                case "{62776173-0000-0010-8000-00AA00389B71}":
                    codec = "SAWB";
                    break;
                case "{0000F521-0000-0010-8000-00AA00389B71}":
                    codec = "PS2_PCM";
                    break;
                case "{0000F522-0000-0010-8000-00AA00389B71}":
                    codec = "PS2_ADPCM";
                    break;
                // Returns "Vorbis2", and the next label returns "FLAC_FRAMED"; names mix case
                // styles, so comparisons must use the exact spelling here.
                case "{8D2FD10B-5841-4A6B-8905-588FEC1ADED9}":
                    codec = "Vorbis2";
                    break;
                case "{1541C5C0-CDDF-477D-BC0A-86F8AE7F8354}":
                    codec = "FLAC_FRAMED";
                    break;
                case "{4C4C454E-0000-0010-8000-00AA00389B71}":
                    codec = "NELLYMOSER";
                    break;
                // A prefix test on "PCM" accepts "PCM" itself and every name from here to
                // "PCM_FL64_le", but not "PS2_PCM", "DVD_LPCM_AUDIO" or "HDMV_LPCM_AUDIO", which
                // start differently.
                case "{454E4F4E-0000-0010-8000-00AA00389B71}":
                    codec = "PCM_NONE";
                    break;
                case "{20776172-0000-0010-8000-00AA00389B71}":
                    codec = "PCM_RAW";
                    break;
                case "{736F7774-0000-0010-8000-00AA00389B71}":
                    codec = "PCM_TWOS";
                    break;
                case "{74776F73-0000-0010-8000-00AA00389B71}":
                    codec = "PCM_SOWT";
                    break;
                case "{34326E69-0000-0010-8000-00AA00389B71}":
                    codec = "PCM_IN24";
                    break;
                case "{32336E69-0000-0010-8000-00AA00389B71}":
                    codec = "PCM_IN32";
                    break;
                case "{32336C66-0000-0010-8000-00AA00389B71}":
                    codec = "PCM_FL32";
                    break;
                case "{34366C66-0000-0010-8000-00AA00389B71}":
                    codec = "PCM_FL64";
                    break;
                // Each "_le" name comes from its own label, so "PCM_IN24" and "PCM_IN24_le" are
                // two separate results, not one name with a flag.
                case "{696E3234-0000-0010-8000-00AA00389B71}":
                    codec = "PCM_IN24_le";
                    break;
                case "{696E3332-0000-0010-8000-00AA00389B71}":
                    codec = "PCM_IN32_le";
                    break;
                case "{666C3332-0000-0010-8000-00AA00389B71}":
                    codec = "PCM_FL32_le";
                    break;
                case "{666C3634-0000-0010-8000-00AA00389B71}":
                    codec = "PCM_FL64_le";
                    break;
                case "{34616D69-0000-0010-8000-00AA00389B71}":
                    codec = "IMA4";
                    break;
                // Reached for null, for any string not written exactly like a label after
                // upper-casing, and for GUIDs with no entry; codec is left empty.
                default:
                    // With calls made one after another, only the first miss is reported. The
                    // check runs before the flag is set, so the first unknown GUID sends one event
                    // and a later, different unknown GUID sends none.
                    if (!codecSent) {
                        // The event carries the argument exactly as passed, not the upper-cased
                        // copy, because ToUpperInvariant returns a new string and guid itself is
                        // not changed. For a null argument the dictionary holds a null value, and
                        // the third argument to TrackEvent is null.
                        Telemetry.TrackEvent("CODEC Missing", new Dictionary<string, string>() {
                          { "Codec", guid},
                        }, null);
                    }
                    // Set on every miss, not only inside the check; after the first miss this has
                    // the same effect, since the flag only ever moves from false to true.
                    codecSent = true;
                    break;
            }
            // Returns the matched name, or the empty string from the declaration when no label
            // matched.
            return codec;
        }
    }
}
