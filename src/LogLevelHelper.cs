/*
 * Maps log levels to short labels for output lines. The Category overloads test five flags in a
 * fixed order (Information, Debug, Warning, Error, Form) and return the label of the first flag
 * fully present. A combined level is therefore named after its earliest flag in that order. The
 * string overload takes the first character of the level text.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace TorroVik
{
    /// <summary>
    /// 日志级别的辅助功能接口
    /// </summary>
    [Guid("4994DF64-F1C7-4789-A503-8F913CA98CF0")]
    public sealed class LogLevelHelper
    {
        public static string GetSimpleName(Category t)
        {
            // Information is tested first, so Information|Error gives "I", not "E".
            if ((t & Category.Information) == Category.Information)
            {
                return "I";
            }
            else if ((t & Category.Debug) == Category.Debug)
            {
                return "D";
            }
            else if ((t & Category.Warning) == Category.Warning)
            {
                return "W";
            }
            else if ((t & Category.Error) == Category.Error)
            {
                return "E";
            }
            else if ((t & Category.Form) == Category.Form)
            {
                return "F";
            }
            else
            {
                // Reached when none of the five flags is present. It takes the first character of
                // the enum's text, which for an unnamed value is the start of its number.
                return t.ToString().Substring(0, 1);
            }
        }

        public static string GetShorterName(Category t)
        {
            if ((t & Category.Information) == Category.Information)
            {
                return "Info";
            }
            else if ((t & Category.Debug) == Category.Debug)
            {
                return "Debug";
            }
            else if ((t & Category.Warning) == Category.Warning)
            {
                return "Warn";
            }
            else if ((t & Category.Error) == Category.Error)
            {
                return "Error";
            }
            else if ((t & Category.Form) == Category.Form)
            {
                return "Form";
            }
            else
            {
                string str = t.ToString();
                // Math.Min keeps Substring in range for text shorter than four characters; for
                // example, "0" gives "0".
                return str.Substring(0, Math.Min(4, str.Length));
            }
        }

        public static string GetSimpleName(string t)
        {
            // With ?., a null string compares as null > 0, which is false, so both null and empty
            // give "I".
            if (t?.Length > 0)
            {
                return t.Substring(0, 1);
            }
            return "I";
        }
    }
}
