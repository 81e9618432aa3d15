/*
 * Turns a numeric Windows message into its WindowMessage enum name for logging, building a lookup
 * table from the enum on the first call and reusing it afterwards; unknown values come back as "No
 * Message for" plus the number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Vanara.PInvoke;

namespace Melratra
{
    public class WindowMessageTranslation
    {
        public static Dictionary<uint, string> windowMessageDict;

        [DebuggerStepThrough]
        public static string TranslateMessage(uint message)
        {
            if (windowMessageDict == null)
            {
                windowMessageDict = new Dictionary<uint, string>();
                foreach (uint v in Enum.GetValues(typeof(WindowMessage)))
                {
                    // Several enum names can share one value; the check keeps the first and stops
                    // Add from throwing on duplicates.
                    if (!windowMessageDict.ContainsKey(v))
                        windowMessageDict.Add(v, ((WindowMessage)v).ToString());
                }
            }
            if (windowMessageDict.ContainsKey(message))
            {
                return windowMessageDict[message];
            }
            else
            {
                return "No Message for " + message.ToString();
            }
        }

    }
}
