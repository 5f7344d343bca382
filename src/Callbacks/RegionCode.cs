/*
 * Maps a region name to the Strings.Instance member named "Region" plus the upper-cased name, so
 * "eu" looks up RegionEU; an empty name means RegionAuto.
 */
using System;
using Protocols;

namespace Callbacks
{
    public struct RegionCode
    {
        public string RegionName;
        public Strings.Instance Region;
        public float Weight;
        public static bool TryParseRegion(string q)
        {
            Strings.Instance id;
            return Enum.TryParse<Strings.Instance>("Region" + q.ToUpperInvariant(), out id);
        }

        public RegionCode(string q, float r = -1f)
        {
            this.RegionName = q;
            this.Weight = r;
            if (q == string.Empty)
            {
                this.Region = Strings.Instance.RegionAuto;
                return;
            }
            // Enum.Parse throws for an unknown name, so check with TryParseRegion first. A null
            // name throws as well.
            this.Region = (Strings.Instance)Enum.Parse(typeof(Strings.Instance), "Region" + this.RegionName.ToUpperInvariant());
        }

        public static RegionCode AutoRegion = new RegionCode(string.Empty, 0f);
    }
}
