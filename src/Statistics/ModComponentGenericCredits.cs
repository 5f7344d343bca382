/*
 * Holds the credits as a lazily built, cached list of sections, each made of entries with a role,
 * name, model asset name and featured flag. GetSections builds the list on its first call, marks
 * the first two sections as non-scrolling, and then gives every entry a GridPoint2 key made of its
 * section index and entry index. GetEntry and GetSection look things up by those same two indices
 * and return null for anything out of range, so callers may pass any key.
 */
using System.Collections.Generic;

namespace Statistics
{
    class CreditsCatalog
    {
        /// <summary>
        /// Null until the first GetSections call; after that call, the same list is returned every
        /// time.
        /// </summary>
        static List<CreditSection> sections;

        public static CreditEntry GetEntry(int section, int entry)
        {
            List<CreditSection> all = GetSections();
            // Both indices are range-checked. With eight sections, section 8 or entry -1 yields
            // null rather than an exception.
            return (section >= 0 && section < all.Count && entry >= 0 && entry < all[section].Entries.Count) ? all[section].Entries[entry] : null;
        }

        public static CreditSection GetSection(int section)
        {
            List<CreditSection> all = GetSections();
            return (section >= 0 && section < all.Count) ? all[section] : null;
        }

        public static List<CreditSection> GetSections()
        {
            if (sections != null)
                return sections;
            // Every section receives this same loader instance, and entries without an explicit
            // asset draw from it in the order they are added.
            Profiles.Loader random = new Profiles.Loader(120224, 1);
            // Entries with an empty role, including every heading, later show only the name.
            // Entries given an explicit asset keep that asset and do not draw from the loader.
            List<CreditSection> result = new List<CreditSection>
            {
                new CreditSection(random, "Developed by\nLunar Attic GmbH")
                  .AddEntry("", "Arno Kessel", "CyriDex_1")
                  .AddEntry("", "Bruno Falk", "CyriDex_1")
                  .AddEntry("", "Cedric Holm", "CyriDex_1")
                  .AddEntry("", "Dario Kranz", "CyriDex_1"),
                new CreditSection(random, "Music and Sound Design by")
                  .AddEntry("", "Elena Marsch", "Worker_32")
                  .AddEntry("", "Fabian Rossetti", "Worker_32"),
                new CreditSection(random, "Published by\nBrightmoor Publishing GmbH")
                  .AddEntry("CEO", "Gerd Lindner")
                  .AddEntry("COO", "Hugo Pfeil")
                  .AddEntry("Creative Director", "Ingo Stahl")
                  .AddEntry("Technical Director", "Jörg Wendt")
                  .AddEntry("Head of Production", "Karl Ostrow")
                  .AddEntry("Publishing Director", "Lars Merten")
                  .AddEntry("Community Management", "Malte Quast")
                  .AddEntry("Community Management", "Nico Reuter")
                  .AddEntry("Sales & Product Management", "Oskar Vogt")
                  .AddEntry("Sales & Product Management", "Rainer Dorn")
                  .AddEntry("Sales & Product Management", "Simon Albers")
                  .AddEntry("Lead Motion Designer", "Till Brandes")
                  .AddEntry("Support & Localilzation", "Ulla Sommer")
                  .AddEntry("Human Resources", "Vera Kunze")
                  .AddEntry("Accounting", "Wilko Hanke")
                  .AddEntry("Accounting", "Yvonne Stroh")
                  .AddEntry("IT Administration", "Ole-Jens Martens")
                  .AddEntry("IT Administration", "Rui Tavares")
                  .AddEntry("Localization", "Moritz Seidel")
                  .AddEntry("Mastering", "Anton Keller")
                  .AddEntry("Mastering", "Bernd Kaiser")
                  .AddEntry("Head of QA", "Leyla Ahrens")
                  .AddEntry("Quality Assurance", "Dirk Lorenz")
                  .AddEntry("Quality Assurance", "Timo Grabow")
                  .AddEntry("Quality Assurance", "Henrik Möbius")
                  .AddEntry("Quality Assurance", "Dirk Lorenz")
                  .AddEntry("Quality Assurance", "Lutz Ebeling"),
                new CreditSection(random, "Console Porting")
                  .AddHeading("Harborline Ports, LLC"),
                new CreditSection(random, "Localization")
                  .AddEntry("Localization Director", "Ulla Sommer")
                  .AddEntry("English proofreading", "Tom Ashby")
                  .AddEntry("French translation, proofreading and LQA", "Lingua Forge")
                  .AddEntry("Russian translation, proofreading and LQA", "Irina Sokolova")
                  .AddEntry("Brazilian Portuguese translation, proofreading and LQA", "Rafael Moreira")
                  .AddEntry("Chinese and Korean translation, proofreading and LQA", "Lanternleaf Studio"),
                new CreditSection(random, "In cooperation\nwith Jadebridge Inc.")
                  .AddFeaturedHeading("马磊 Lei Ma")
                  .AddFeaturedEntry("Operating", "黄涛 Tao Huang")
                  .AddFeaturedEntry("Operating", "孙浩 Hao Sun")
                  .AddFeaturedEntry("Operating", "郭宁 Ning Guo")
                  .AddFeaturedEntry("Operating", "高伟 Wei Gao")
                  .AddFeaturedEntry("Operating", "何静 Stella")
                  .AddFeaturedEntry("Operating", "林川 Chuan Lin")
                  .AddFeaturedEntry("Operating", "宋明 Ming Song")
                  .AddFeaturedEntry("Marketing", "罗欣 Sunny Luo")
                  .AddFeaturedEntry("Marketing", "谢雪 Snow Xie")
                  .AddFeaturedEntry("Marketing", "唐丽 Lily Tang")
                  .AddFeaturedEntry("Marketing", "韩冰 Ben Han")
                  .AddFeaturedEntry("Business", "邓超 Chao Deng")
                  .AddFeaturedEntry("Business", "曹颖 Ying Cao")
                  .AddFeaturedEntry("Business", "彭琳 Lynn Peng")
                  .AddFeaturedEntry("Project Management", "袁立 Kevin Yuan")
                  .AddFeaturedEntry("Project Management", "蔡萌 Mona"),
                new CreditSection(random, "Special Thanks To")
                  .AddHeading("Quirin Ahlers")
                  .AddHeading("pixelmarmot")
                  .AddHeading("Konrad Pagel")
                  .AddEntry("ETH Game Technology Center", "Prof. Dr. Alan Corbett")
                  .AddEntry("ETH Game Technology Center", "Dr. Marco Villiger")
                  .AddEntry("ETH Game Technology Center", "Owen Fletcher")
                  .AddEntry("ETH Game Technology Center", "Tiago Mendes")
                  .AddEntry("ETH Game Technology Center", "Claire Dubois")
                  .AddHeading("Pro Helvetia")
                  .AddHeading("The Ludicous Team")
                  .AddHeading("The Indie Arena Booth Team")
                  .AddHeading("Our Early Playtesters\n&Beta Testers")
                  .AddEntry("", "Gravelrose", "Worker_24")
                  .AddHeading("Everyone else on\nour Discord Server")
                  .AddHeading("You!"),
                new CreditSection(random, "External Libraries\nand Content")
                  .AddEntry("", "Made with FMOD Studio \nby Firelight Technologies Pty Ltd.", "Crate_1")
                  .AddEntry("(Ms-PL, Copyright (c) 2009-2019 The MonoGame Team)", "MonoGame", "Crate_1")
                  .AddEntry("(MIT, Copyright (c) 2010-2014 SharpDX - Remy Castaing)", "SharpDX", "Crate_1")
                  .AddEntry("(MIT, Copyright (c) 2010 Petr Novak, Grant Ellison)", "MIConvexHull", "Crate_1")
                  .AddEntry("(MIT, Copyright (c) 2013 Victor 'Skyfox' Lindqvist)", "High-Speed-Priority-Queue-for-C-Sharp", "Crate_1")
                  .AddEntry("(MIT, Copyright (c) 2017 Erik Sandvik)", "VelcroPhysics", "Crate_1")
                  .AddEntry("(MIT, Copyright (c) 2016 Facepunch Studios LTD)", "Facepunch.Steamworks", "Crate_1")
                  .AddEntry("Font", "m6x11 by Joost Verbeek", "Crate_1")
                  .AddEntry("Font", "Noto Sans by Google", "Crate_1"),
            };

            // All other sections keep the default of scrolling, which widens each of their entry
            // triggers' windows to the section's entry count.
            result[0].IsScrolling = false;
            result[1].IsScrolling = false;

            // Indices are assigned only after all sections exist, so keys follow list order;
            // reordering the list changes every key.
            for (int index = 0; index < result.Count; index++)
                result[index].AssignIndex(index);
            // The cache is set only after the list is complete and indexed.
            sections = result;
            return result;
        }
    }

    /// <summary>
    /// A titled group of credit entries. The Add methods return the section itself so calls can be
    /// chained.
    /// </summary>
    class CreditSection
    {
        /// <summary>
        /// Set by AssignIndex to the section's position in the catalog list.
        /// </summary>
        public int Index;
        public int LineSpacing = 2;
        public string Title;
        /// <summary>
        /// Defaults to scrolling; GetSections turns this off for the first two sections.
        /// </summary>
        public bool IsScrolling = true;
        public int Indent = 1;
        public List<CreditEntry> Entries = new List<CreditEntry>();
        Profiles.Loader loader;

        public CreditSection(Profiles.Loader random, string title)
        {
            this.Title = title;
            this.loader = random;
        }

        public CreditSection AddEntry(string role, string name, string assetName = "")
        {
            // An empty asset name means no explicit model, so the loader-based constructor picks
            // one. A model therefore cannot be given as an empty string.
            if (assetName == "") this.Entries.Add(new CreditEntry(role, name, this.loader, false));
            else this.Entries.Add(new CreditEntry(role, name, assetName, false));
            return this;
        }

        public CreditSection AddFeaturedEntry(string role, string name, string assetName = "")
        {
            if (assetName == "") this.Entries.Add(new CreditEntry(role, name, this.loader, true));
            else this.Entries.Add(new CreditEntry(role, name, assetName, true));
            return this;
        }

        /// <summary>
        /// A heading is an entry with an empty role and a model picked by the loader.
        /// </summary>
        public CreditSection AddHeading(string name)
        {
            CreditEntry entry = new CreditEntry(name, this.loader, false);
            this.Entries.Add(entry);
            return this;
        }

        public CreditSection AddFeaturedHeading(string name)
        {
            CreditEntry entry = new CreditEntry(name, this.loader, true);
            this.Entries.Add(entry);
            return this;
        }

        internal void AssignIndex(int index)
        {
            this.Index = index;
            // Each entry's Key becomes (section index, entry position), which is what GetEntry and
            // the entry trigger expect.
            for (int entry = 0; entry < this.Entries.Count; entry++)
                this.Entries[entry].Key = new Discord.GridPoint2(index, entry);
        }
    }

    /// <summary>
    /// One credit line; its Key is filled in by CreditSection.AssignIndex.
    /// </summary>
    class CreditEntry
    {
        public static float DefaultWidth;
        public string Role;
        public string Name;
        public string AssetName;
        public Discord.GridPoint2 Key;
        public bool IsFeatured;

        public CreditEntry(string name, Profiles.Loader random, bool featured) : this(string.Empty, name, random, featured)
        {
        }

        public CreditEntry(string role, string name, Profiles.Loader random, bool featured)
        {
            // The asset name is Worker_ followed by NextIntBelow(35) plus one. This is the only
            // place where the loader is drawn from.
            int worker = random.NextIntBelow(35) + 1;
            this.AssetName = "Worker_" + worker.ToString();
            this.Role = role;
            this.Name = name;
            this.IsFeatured = featured;
        }

        /// <summary>
        /// The asset name is used as given, and no draw is made from the loader.
        /// </summary>
        public CreditEntry(string role, string name, string assetName, bool featured)
        {
            this.Role = role;
            this.Name = name;
            this.AssetName = assetName;
            this.IsFeatured = featured;
        }
    }
}
