// Stand-in for the maker's Jam.Utils library (product registration and command-line parsing),
// written from its callers. Declaring Jam.Utils also declares the namespace Jam; Jam.Forms is
// declared by Wizard.cs (Jam.Forms.Wizard).
using System;

namespace Jam.Utils
{
    /// <summary>
    /// Describes the running product.
    /// </summary>
    public class JamUtilsCoreObject
    {
        public string Product { get; set; }

        public string ProductVarName { get; set; }
    }

    /// <summary>
    /// Holds the product description for the process.
    /// </summary>
    public static class JamUtilsCore
    {
        public static JamUtilsCoreObject CoreObject { get; set; }

        /// <summary>
        /// Nothing more to prepare here: the stand-in keeps only the product description.
        /// </summary>
        public static void Initialize()
        {
        }
    }

    /// <summary>
    /// Reads the process command line: switches such as "/Install", each option's value in the
    /// argument that follows it ("/Instance DEMO"). Names match without regard to case.
    /// </summary>
    public static class CommandLineParser
    {
        private static int IndexOf(string pName)
        {
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 1; i < args.Length; i++)
                if (string.Equals(args[i], pName, StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }

        public static bool ContainsParam(string pName)
        {
            return IndexOf(pName) > 0;
        }

        /// <summary>
        /// The argument after pName, or null when pName is absent or last.
        /// </summary>
        public static string GetParamOption(string pName)
        {
            int i = IndexOf(pName);
            string[] args = Environment.GetCommandLineArgs();
            return i > 0 && i + 1 < args.Length ? args[i + 1] : null;
        }
    }
}
