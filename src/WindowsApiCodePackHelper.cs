/*
 * Reads a drive's System.Volume.BitLockerProtection shell property through the Windows API Code
 * Pack, addressing the drive as its letter followed by a colon. One method counts several property
 * values as protected, and the other counts a single value as locked. Only the locked check
 * validates its input and turns any exception into false.
 */
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using System;

namespace Melratra
{
    class WindowsAPICodePackHelper
    {
        
        public static bool isBitlockerProtected(string letter)
        {



            IShellProperty a;

            ShellObject so = ShellObject.FromParsingName(letter + ":");
            ShellProperties sp = so.Properties;
            a = sp.GetProperty("System.Volume.BitLockerProtection");

            // The property is read as a nullable int. A null value is unequal to every listed
            // value, so it yields false.
            var result = a as ShellProperty<int?>;

            if (result.Value == 1
            || result.Value == 3
            || result.Value == 5)
                return true;
            return false;
        }
        public static bool isBitlockerLocked(string path)
        {
             // Only the path's first character is taken as the drive letter, and an empty path
             // returns false before any shell lookup.
             if (path.Length < 1) return false;
          var letter = path.Substring(0, 1);
          
            try
            {


                IShellProperty a;
                ShellObject so = ShellObject.FromParsingName(letter + ":");
                ShellProperties sp = so.Properties;
                a = sp.GetProperty("System.Volume.BitLockerProtection");

                var result = a as ShellProperty<int?>;

                if (result.Value == 6)
                    return true;
                return false;
            }
            catch (Exception )
            {

                return false; ;
            }

        }

    }
}
