/*
 * Supplies a list of neutral cultures plus one extra English entry flagged as imperial. The extra
 * entry's name properties report "English (US)" and its two-letter code reports "en-US", while the
 * culture underneath stays the neutral English one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace ProdLib_Common
{
    public class CultureInfoExt : CultureInfo
    {
        /// <summary>
        /// Set only through the two-argument constructor and false for every other instance, whose
        /// properties fall through to the base culture.
        /// </summary>
        private bool _imperial;
        private string _imperialCode { get { return _imperial ? "en-US" : ""; } }
        private string _imperialName { get { return _imperial ? "English (US)" : ""; } }
        /// <summary>
        /// Keeps only the neutral cultures from the framework list, so a type without neutral
        /// cultures gives an empty array. Right after the first neutral culture with language "en",
        /// one imperial copy of it is added, and only once.
        /// </summary>
        public static new CultureInfoExt[] GetCultures(System.Globalization.CultureTypes type)
        {
            System.Globalization.CultureInfo[] infos = System.Globalization.CultureInfo.GetCultures(type);
            bool bAlreadyDone = false;
            List<CultureInfoExt> list = new List<CultureInfoExt>();
            foreach (System.Globalization.CultureInfo info in infos)
            {
                if (info.IsNeutralCulture)
                {
                    list.Add(new CultureInfoExt(info.Name));
                    if (info.TwoLetterISOLanguageName == "en" && !bAlreadyDone)
                    {
                        list.Add(new CultureInfoExt(info.Name, true));
                        bAlreadyDone = true;
                    }
                }
            }
            return list.ToArray();
        }
        public CultureInfoExt(string name) : base(name)
        {
        }
        public CultureInfoExt(string name,bool imperial)
            : base(name)
        {
            _imperial = imperial;
        }
        /// <summary>
        /// For the imperial entry, Name, DisplayName, NativeName and EnglishName all return
        /// "English (US)"; formatting and comparison still come from the base culture.
        /// </summary>
        public override string Name
        {
            get
            {
                return _imperial ? _imperialName : base.Name;
            }
        }
        public override string DisplayName
        {
            get
            {
                return _imperial ? _imperialName : base.DisplayName;
            }
        }
        public override string NativeName
        {
            get
            {
                return _imperial ? _imperialName : base.NativeName;
            }
        }
        public override string EnglishName
        {
            get
            {
                return _imperial ? _imperialName : base.EnglishName;
            }
        }
        public override string TwoLetterISOLanguageName
        {
            get
            {
                // The imperial entry reports "en-US" here instead of a two-letter code.
                return _imperial ? _imperialCode : base.TwoLetterISOLanguageName;
            }
        }
        public override CompareInfo CompareInfo
        {
            get
            {
                return base.CompareInfo;
            }
        }
        public override TextInfo TextInfo
        {
            get
            {
                return base.TextInfo;
            }
        }
        public override bool Equals(object value)
        {
            return base.Equals(value);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override string ToString()
        {
            return base.ToString();
        }
    }
}
