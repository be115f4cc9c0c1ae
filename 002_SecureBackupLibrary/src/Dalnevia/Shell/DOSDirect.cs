/*
 * A retired shell helper: any use is a compile error, and both overloads only return an empty
 * string.
 */
using System;

namespace Dalnevia.Shell
{
    [Obsolete("Use newest CommandLine class", true)]
    public class DOSDirect
    {
        public static string Execute(string strCommand)
        {
            return "";
        }

        public static string Execute(string[] strCommands)
        {
            return "";
        }
    }
}
