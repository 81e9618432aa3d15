/*
 * Reads a WINDOWPLACEMENT from a JSON object with named fields flags, showCmd, ptMinPosition,
 * ptMaxPosition and rcNormalPosition. WindowsPlacementManager adds it only as a fallback after
 * plain deserialization fails, and only for reading.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Windows;
using Vanara.PInvoke;

namespace Melratra
{
    public class WindowPlacementConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Vanara.PInvoke.User32.WINDOWPLACEMENT);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var jo = JObject.Load(reader);
            // Starting from CreateWindowPlacement keeps the length field filled in, which this
            // reader never takes from the JSON.
            var sout = WindowsPlacementManager.CreateWindowPlacement();
            // Every key is required; a missing one yields a null token, Value<int> throws, and the
            // caller's catch handles it.
            sout.flags = (User32.WindowPlacementFlags)jo["flags"].Value<int>();
            sout.showCmd = (ShowWindowCommand)jo["showCmd"].Value<int>();
            sout.ptMinPosition = new POINT()
            {
                x = jo["ptMinPosition"]["x"].Value<int>(),
                y = jo["ptMinPosition"]["y"].Value<int>()
            };
            sout.ptMaxPosition = new POINT()
            {
                x = jo["ptMaxPosition"]["x"].Value<int>(),
                y = jo["ptMaxPosition"]["y"].Value<int>()
            };
            sout.rcNormalPosition = new RECT()
            {
                left = jo["rcNormalPosition"]["left"].Value<int>(),
                top = jo["rcNormalPosition"]["top"].Value<int>(),
                right = jo["rcNormalPosition"]["right"].Value<int>(),
                bottom = jo["rcNormalPosition"]["bottom"].Value<int>()
            };
            return sout;

        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writing is unsupported; saved placements are produced by JsonConvert without this
            // converter.
            throw new NotSupportedException();
        }
    }

}
