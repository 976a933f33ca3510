using System;
using System.Text.RegularExpressions;

namespace IxroRia.CrashInfo
{
    public static class Logging
    {
        /// <summary>
        /// An analytics event name for a caught exception: class, exception type and the method that
        /// threw, as letters, digits and '_' only, at most 40 characters.
        /// </summary>
        public static string GetStackTrace(Exception e, string className)
        {
            var name = className + "_" + e?.GetType().Name.Replace("Exception", "") + "_" + e?.TargetSite?.Name;
            name = Regex.Replace(name, "[^A-Za-z0-9_]", "_");
            name = name.Length > 40 ? name.Substring(0, 40) : name;
            return name.TrimEnd('_');
        }
    }
}
