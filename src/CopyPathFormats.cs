/*
 * Path copy formats; the StringEnumConverter makes Json.NET write and read these as member names
 * rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melratra
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CopyPathFormats
    {
        Backslash,
        BackslashBackslash,
        Slash,
        BackslashAndQuotes,
        BackslashBackslashAndQuotes,
        SlashAndQuotes,
        LongPath,
        ShortPath
    }
}
