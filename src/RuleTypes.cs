/*
 * Rule kinds; the StringEnumConverter makes Json.NET store them as names like Replace, not
 * numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melratra
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RuleTypes
    {
        Simple,
        Replace,
        ReplaceRegex,
        MP3,
        Image,
        Video,
        Document
    }
}
