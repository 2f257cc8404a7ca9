/*
 * Resolves a scanned barcode to articles, choosing from its type and shape between a lookup by PZN
 * and a lookup by barcode string. The core FindArtikel takes both lookups as delegates. The other
 * overloads wrap a single-result lookup, strip a leading dash (FindArtikel2), or build both
 * lookups over an in-memory list and return the first match. PZNs derived from an ArtikelTypNr get
 * their check digit from PZNParser.
 */
using AIT2.Poco.Light;

using System;
using System.Collections.Generic;
using System.Linq;

namespace AIT2.Poco.Tools
{
    public class BarcodeTools
    {
        /// <summary>
        /// Lookup by barcode string: a false matchCodeType ignores the stored code type, and a null
        /// exclude excludes no type.
        /// </summary>
        public delegate T codeSearchDelegate<T>(AIT2StrichcodeLightPoco codeToSearch, bool matchCodeType = false, IEnumerable<AIT2StrichcodeEnum> exclude = null);
        public static IEnumerable<T> FindArtikel<T>(AIT2StrichcodeLightPoco strichcode, Func<int, IEnumerable<T>> pznSearch, codeSearchDelegate<IEnumerable<T>> codeSearch)
        {
            if (strichcode == null) throw new ArgumentNullException("Strichcode darf nicht null sein");
            if (strichcode.Code == null) throw new ArgumentNullException("Code darf nicht null sein");

            string strCode = strichcode.Code;
            AIT2StrichcodeEnum codeTyp = strichcode.Typ;
            switch (codeTyp)
            {
                case AIT2StrichcodeEnum.EAN8:
                case AIT2StrichcodeEnum.EAN13:
                case AIT2StrichcodeEnum.UPC:
                case AIT2StrichcodeEnum.GTIN:
                case AIT2StrichcodeEnum.PPN:
                    // Plain product codes match stored codes with the same string and any type
                    // except Code39.
                    return codeSearch(strichcode, false, new AIT2StrichcodeEnum[] { AIT2StrichcodeEnum.Code39 });

                case AIT2StrichcodeEnum.Code39:
                    // Dash-prefixed codes of 8 or 9 characters are looked up as Code39-only codes.
                    // Other lengths fail every later test and end with an empty result.
                    if (strCode.StartsWith("-"))
                    {
                        if (strCode.Length == 8 || strCode.Length == 9)
                            return codeSearch(strichcode, true);
                    }
                    // The pattern is "+", six digits, "+", and the digits form an ArtikelTypNr.
                    // For example, "+123456+" gives a weighted sum of 112, remainder 2 and PZN
                    // 1234562. Without a valid check digit the result is empty.
                    if (strCode.StartsWith("+") && strCode.EndsWith("+") && strCode.Length == 8 && int.TryParse(strCode.Substring(1, 6), out int iArtTypNr_fromCode))
                    {
                        if (PZNParser.TryArtTypNrToPZN(iArtTypNr_fromCode, out int PZN))
                            return pznSearch(PZN);
                        return new List<T>();
                    }
                    // "0" plus seven digits is taken as the PZN itself; for example, "01234562"
                    // searches 1234562, without checking its check digit.
                    if (strCode.StartsWith("0") && strCode.Length == 8 && int.TryParse(strCode.Substring(1), out int pzn))
                        return pznSearch(pzn);
                    // A six-digit code starting with 8 is an ArtikelTypNr; for example, "800000"
                    // gives sum 16, remainder 5 and PZN 8000005.
                    if (strCode.StartsWith("8") && strCode.Length == 6 && int.TryParse(strCode, out int iArtTypNr))
                    {
                        if (PZNParser.TryArtTypNrToPZN(iArtTypNr, out int PZN))
                            return pznSearch(PZN);
                    }
                    return new List<T>();

                default:
                    return new List<T>();
            }
        }
        /// <summary>
        /// Works like FindArtikel, except that dash-prefixed Code39 codes of 8 or 9 characters are
        /// searched without the dash, still restricted to Code39. For example, "-1234567" is
        /// searched as "1234567". All other calls reach codeSearch unchanged.
        /// </summary>
        public static IEnumerable<T> FindArtikel2<T>(AIT2StrichcodeLightPoco strichcode, Func<int, IEnumerable<T>> pznSearch, codeSearchDelegate<IEnumerable<T>> codeSearch)
        {
            return FindArtikel(strichcode, pznSearch, (codeToSearch, matchCodeType, exclude) =>
            {
                if (codeToSearch.Typ == AIT2StrichcodeEnum.Code39 && codeToSearch.Code.StartsWith("-"))
                {
                    if (codeToSearch.Code.Length == 8 || codeToSearch.Code.Length == 9)
                    {
                        var codeQuery = new AIT2StrichcodeLightPoco()
                        {
                            Code = codeToSearch.Code.Substring(1),
                            Typ = AIT2StrichcodeEnum.Code39
                        };
                        return codeSearch(codeQuery, true);
                    }
                }
                return codeSearch(codeToSearch, matchCodeType, exclude);
            });
        }
        /// <summary>
        /// Turns a lookup that returns one article or null into a list of zero or one element.
        /// </summary>
        public static IEnumerable<T> FindArtikel<T>(AIT2StrichcodeLightPoco strichcode, Func<int, T> pznSearch, codeSearchDelegate<IEnumerable<T>> codeSearch)
        {
            Func<int, IEnumerable<T>> pznSearch2 = (pzn) =>
            {
                var list = new List<T>(1);
                var artikel = pznSearch(pzn);
                if (artikel != null) list.Add(artikel);
                return list;
            };
            return FindArtikel(strichcode, pznSearch2, codeSearch);
        }
        /// <summary>
        /// Searches an in-memory list. An article with a null PZN never matches a PZN search, and
        /// the method returns default(T) when nothing is found.
        /// </summary>
        public static T FindArtikel<T, S>(AIT2StrichcodeLightPoco strichcode, IEnumerable<T> list,
            Func<T, IEnumerable<S>> strichcodesSelector, Func<S, string> codeSelector, Func<S, AIT2StrichcodeEnum> typSelector, Func<T, int?> pznSelector)
        {
            Func<int, IEnumerable<T>> pznSearch = (pzn) =>
            {
                return list.Where(a => pznSelector(a) == pzn);
            };
            codeSearchDelegate<IEnumerable<T>> codeSelect = (code, codetypeMatch, exclude) =>
            {
                // An article matches when any of its barcodes has the identical Code string, a
                // type not in exclude, and, when codetypeMatch is set, the query's type.
                // strichcodesSelector must not return null.
                return list.Where(a => strichcodesSelector(a).Any(s =>
                {
                    if (codeSelector(s) == code.Code)
                        if (exclude == null || !exclude.Contains(typSelector(s)))
                            if (!codetypeMatch || typSelector(s) == code.Typ)
                                return true;
                    return false;
                }));

            };
            // Where is deferred, so the list is first scanned here and the scan stops at the first
            // match.
            return FindArtikel(strichcode, pznSearch, codeSelect).FirstOrDefault();
        }
        /// <summary>
        /// Same list search as the previous overload, but routed through FindArtikel2, so
        /// dash-prefixed Code39 codes are compared without the dash.
        /// </summary>
        public static T FindArtikel2<T, S>(AIT2StrichcodeLightPoco strichcode, IEnumerable<T> list,
            Func<T, IEnumerable<S>> strichcodesSelector, Func<S, string> codeSelector, Func<S, AIT2StrichcodeEnum> typSelector, Func<T, int?> pznSelector)
        {
            Func<int, IEnumerable<T>> pznSearch = (pzn) =>
            {
                return list.Where(a => pznSelector(a) == pzn);
            };
            codeSearchDelegate<IEnumerable<T>> codeSelect = (code, codetypeMatch, exclude) =>
            {
                return list.Where(a => strichcodesSelector(a).Any(s =>
                {
                    if (codeSelector(s) == code.Code)
                        if (exclude == null || !exclude.Contains(typSelector(s)))
                            if (!codetypeMatch || typSelector(s) == code.Typ)
                                return true;
                    return false;
                }));

            };
            return FindArtikel2(strichcode, pznSearch, codeSelect).FirstOrDefault();
        }
    }
}
