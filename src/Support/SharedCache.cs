/*
 * Holds process-wide static state: an int-to-int Lookup, a Slots array with its own Count, and a
 * Version. Lookup and Slots stay null until assigned.
 */
using System;
using System.Collections.Generic;
using Effects;

namespace Support
{
  internal static class SharedCache
  {
    public static Dictionary<int, int> Lookup;

    public static Pair<int, object>[] Slots;
    public static int Count;

    public static int Version;
  }
}
