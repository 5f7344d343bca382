/*
 * Builds a C#-style display name for a runtime type. Built-in types get their keyword aliases,
 * generic types get their arguments inside angle brackets with the arity suffix removed, nested
 * types are prefixed with their declaring type, and arrays get a trailing []. It calls itself
 * recursively for generic arguments, declaring types and array element types.
 */
using System;
using System.Collections.Generic;

namespace Callbacks
{
    internal static class TypeNames
    {
        /// <summary>
        /// These keyword spellings are returned as they are, before any generic, nested or array
        /// handling.
        /// </summary>
        private static readonly Dictionary<Type, string> Aliases = new Dictionary
            <Type, string>
        {
            {typeof (string), "string"},
            {typeof (object), "object"},
            {typeof (bool), "bool"},
            {typeof (byte), "byte"},
            {typeof (char), "char"},
            {typeof (decimal), "decimal"},
            {typeof (double), "double"},
            {typeof (short), "short"},
            {typeof (int), "int"},
            {typeof (long), "long"},
            {typeof (sbyte), "sbyte"},
            {typeof (float), "float"},
            {typeof (ushort), "ushort"},
            {typeof (uint), "uint"},
            {typeof (ulong), "ulong"},
            {typeof (void), "void"}
        };

        public static string GetDisplayName(this Type q)
        {
            string r;
            if (Aliases.TryGetValue(q, out r))
            {
                return r;
            }
            r = q.Name;
            if (q.IsGenericType)
            {
                // Reflection names generic types with a backtick and an arity. For example, List`1
                // is cut at index 4 to List, and the loop below turns it into List<int>. The index
                // must be positive, so a name without a backtick (-1) is left alone.
                int s = r.IndexOf('`');
                if (s > 0)
                {
                    r = r.Remove(s);
                }
                r += "<";
                Type[] t = q.GetGenericArguments();
                for (int u = 0; u < t.Length; u++)
                {
                    string v = t[u].GetDisplayName();
                    r += u == 0 ? v : ", " + v;
                }
                r += ">";
            }
            if (q.IsNested)
            {
                Type w = q.DeclaringType;
                // A nested type's argument list includes its parent's parameters, so the parent is
                // closed with the leading ones, as many as the parent's arity.
                if (w.IsGenericType)
                {
                    Type[] a = q.GetGenericArguments();
                    Array.Resize(ref a, w.GetGenericArguments().Length);
                    w = w.MakeGenericType(a);
                }
                r = w.GetDisplayName() + "." + r;
            }
            // An array's own reflection name is discarded in favour of its element type's display
            // name, so int[] yields int[] rather than Int32[].
            return q.IsArray ? q.GetElementType().GetDisplayName() + "[]" : r;
        }
    }
}
