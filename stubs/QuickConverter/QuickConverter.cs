// Stand-in for the QuickConverter library, written from the program's calls.
using System;
using System.Collections.Generic;

namespace QuickConverter
{
    public static class EquationTokenizer
    {
        private static readonly Dictionary<string, string> Namespaces = new Dictionary<string, string>();

        // Makes the types of the given type's namespace (and assembly) nameable in expressions.
        public static void AddNamespace(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            lock (Namespaces)
                Namespaces[type.Namespace ?? ""] = type.Assembly.FullName;
        }
    }
}
