/*
 * Extension and static helpers used across the app. Barcode lookup hands the work to BarcodeTools
 * with selectors for the light poco and the entity shape. Other helpers convert scan results and
 * keys, keep lists sorted, bucket Wi-Fi signal strength and reject lists whose summed quantities
 * exceed a fixed limit. None of them keep state.
 */
using AIT2;
using AIT2.Poco.Light;
using AIT2.Poco.Tools;
using VelviTix.Data;
using DalsaVia.Persistence;
using DalsaVia.Services;
using DalsaVia.Services.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalsaVia.Helper
{
    public static class Helper
    {
        public static AIT2ArtikelLightPocoV3 FindArtikelByStrichcode(this IReadOnlyList<AIT2ArtikelLightPocoV3> artikelList, AIT2StrichcodeLightPoco strichcode)
        {
            // Passes selectors for the codes list, code text, type and PZN, so BarcodeTools can
            // match on any of them.
            return BarcodeTools.FindArtikel2(strichcode, artikelList, a => a.Strichcodes, s => s.Code, s => s.Typ, a => a.PZN);
        }

        public static ArtikelEntity FindArtikelByStrichcode(this IReadOnlyList<ArtikelEntity> artikelList, AIT2StrichcodeLightPoco strichcode)
        {
            // The entity stores the type as an int, so it is cast back to AIT2StrichcodeEnum for
            // the comparison.
            return BarcodeTools.FindArtikel2(strichcode, artikelList, a => a.Strichcodes, s => s.Code, s => (AIT2StrichcodeEnum)s.Typ, a => a.PZN);
        }

        public static AIT2StrichcodeLightPoco ToStrichcode(this AIT2DataMatrixCodeLightPoco dataMatrixCode)
        {
            // PPN is checked first, so when both PPN and GTIN are set the result is a PPN code.
            if (dataMatrixCode.PPN != null)
            {
                return new AIT2StrichcodeLightPoco
                {
                    Code = dataMatrixCode.PPN,
                    Typ = AIT2StrichcodeEnum.PPN
                };
            }
            else if (dataMatrixCode.GTIN != null)
            {
                return new AIT2StrichcodeLightPoco
                {
                    Code = dataMatrixCode.GTIN,
                    Typ = AIT2StrichcodeEnum.GTIN
                };
            }

            // Reached only when both PPN and GTIN are null.
            throw new ArgumentException("PPN oder GTIN müssen gesetzt sein!");
        }

        public static string ToLabel(this AIT2StrichcodeLightPoco strichcode)
        {
            // The enum name comes first, e.g. Typ GTIN with Code 123 gives "GTIN 123".
            return $"{strichcode.Typ} {strichcode.Code}";
        }

        public static int ToDigit(this Dependencies.PhysicalKey numKey)
        {
            // A switch is needed because the enum values do not match the digits, e.g. Num1 is not
            // 1. Any non-digit key throws.
            switch (numKey)
            {
                case Dependencies.PhysicalKey.Num0: return 0;
                case Dependencies.PhysicalKey.Num1: return 1;
                case Dependencies.PhysicalKey.Num2: return 2;
                case Dependencies.PhysicalKey.Num3: return 3;
                case Dependencies.PhysicalKey.Num4: return 4;
                case Dependencies.PhysicalKey.Num5: return 5;
                case Dependencies.PhysicalKey.Num6: return 6;
                case Dependencies.PhysicalKey.Num7: return 7;
                case Dependencies.PhysicalKey.Num8: return 8;
                case Dependencies.PhysicalKey.Num9: return 9;
                default: throw new ArgumentException("Not a NumKey!");
            }
        }

        /// <summary>
        /// Returns the index at which <paramref name="item"/> should be inserted in the <paramref name="list"/>. The <paramref name="list"/> must be sorted!
        /// </summary>
        public static int InsertIndex<T>(this IList<T> list, T item, IComparer<T> comparer = null)
        {
            // Linear scan up to the first element not less than item, so an item goes before
            // existing equal ones. For [1,3,3,5] and item 3 the result is 1; an empty list gives
            // 0.
            comparer = comparer ?? Comparer<T>.Default;
            int index = 0;
            while (index < list.Count && comparer.Compare(list[index], item) < 0)
            {
                index++;
            }
            return index;
        }

        /// <summary>
        /// Adds an item to a sorted list. The <paramref name="list"/> must be sorted!
        /// </summary>
        public static void AddSorted<T>(this IList<T> list, T item, IComparer<T> comparer = null)
        {
            // Uses the same scan as InsertIndex, then inserts, so the list must allow Insert.
            // Equal items land in front of existing ones.
            comparer = comparer ?? Comparer<T>.Default;
            int index = 0;
            while (index < list.Count && comparer.Compare(list[index], item) < 0)
            {
                index++;
            }
            list.Insert(index, item);
        }

        /// <summary>
        /// Converts a DateTime to a UTC DateTimeOffset
        /// </summary>
        public static DateTimeOffset ToDateTimeOffset(this DateTime value)
        {
            // SpecifyKind only relabels the value as UTC without shifting the clock, so local
            // 10:00 becomes 10:00 with offset zero.
            return DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }

        public static int GetSignalStrengthDiscrete(this double signalStrength)
        {
            // Both bounds are exclusive: 0.8 gives 3, 0.25 and 0.75 give 2, 0.1 gives 1.
            if (signalStrength > 0.75)
                return 3;
            else if (signalStrength < 0.25)
                return 1;
            else
                return 2;
        }

        /// <summary>
        /// Wirft eine <see cref="DataValidationException"/> wenn zu viele Waren in einer Liste definiert sind.
        /// </summary>
        public static void CheckMaxMengen(
            IEnumerable<Tuple<ArtikelEntity, int>> artikelMengen,
            IEnumerable<Tuple<StrichcodeEntity, int>> strichcodeMengen = null)
        {
            // 10^4 - 1 = 9999, the largest four-digit quantity.
            int maxMenge = (int)(Math.Pow(10, 4) - 1);

            // Quantities are summed per ArtikelTypNr, so several entries of one article count
            // together, e.g. 6000 + 5000 = 11000 is flagged.
            var artikelTooMuch = artikelMengen
                .GroupBy(p => p.Item1.ArtikelTypNr)
                .Where(g => g.Sum(p => p.Item2) > maxMenge)
                .ToList();
            // The code list is optional; when null it is skipped and counts as having no flaws.
            var strichcodeTooMuch = strichcodeMengen?
                .GroupBy(p => p.Item1.Code)
                .Where(g => g.Sum(p => p.Item2) > maxMenge)
                .ToList();

            if (artikelTooMuch.Any() || (strichcodeTooMuch?.Any() ?? false))
            {
                // Each over-limit article or code group counts as one flaw.
                int countFlaws = artikelTooMuch.Count + (strichcodeTooMuch?.Count ?? 0);

                // The message names the first offending article, or the first code only when no
                // article is over the limit.
                string firstArtikel = artikelTooMuch.Any() ? "von " + artikelTooMuch.First().First().Item1.Artikel : null;
                string firstStrichcode = strichcodeTooMuch != null && strichcodeTooMuch.Any() ? "des Codes " + strichcodeTooMuch.First().First().Item1.Code : null;

                // Two flaws add one "other article" clause; four flaws give " sowie von 3 anderen
                // Artikeln".
                string additionalWarnings = countFlaws == 2 ? " sowie von einem anderen Artikel" :
                                           countFlaws > 2 ? $" sowie von {countFlaws - 1} anderen Artikeln" :
                                           "";

                string text = $"Die Gesamtmenge {firstArtikel ?? firstStrichcode}{additionalWarnings} " +
                              $"übersteigt die maximal zulässige Menge von {maxMenge}.";

                // The exception carries the first offending article entity, or else the first code
                // entity.
                throw new DataValidationException("Menge zu hoch", text, (object)artikelTooMuch.FirstOrDefault()?.First().Item1 ?? strichcodeTooMuch?.FirstOrDefault()?.First().Item1);
            }
        }
    }
}
