/*
 * Converts between a six-digit internal ArtikelTypNr and a seven-digit PZN whose last digit is a
 * check digit. Both directions pad the number to six digits, weight the digits 2 to 7 from the
 * left and take the sum modulo 11. CheckPZN and IsPznCorrect reuse TryPZNToArtTypNr.
 */
namespace AIT2.Poco.Tools
{
    public class PZNParser
    {
        public const int PZN_LENGTH = 7;

        /// <summary>
        /// Errechnet Prüfziffer für ArtikelTypNr, welche an letzte Stelle geschrieben wird.
        /// </summary>
        /// <param name="iArtTypNr"></param>
        /// <param name="PZN"></param>
        public static bool TryArtTypNrToPZN(int iArtTypNr, out int PZN)
        {
            var iSumme = 0;
            var sArtTypNr = iArtTypNr.ToString("D06");
            //Prüfsumme
            var iFactor = 2;
            for (int i = 0; i < sArtTypNr.Length; i++)
            {
                iSumme += (int)char.GetNumericValue(sArtTypNr[i]) * iFactor++;
                // With six digits the factor runs from 2 to 7 once; it only wraps back to 2 for
                // numbers above 999999.
                if (iFactor == 8)
                    iFactor = 2;
            }
            // For example, 123456 gives 2+6+12+20+30+42 = 112, and 112 % 11 = 2, so the PZN is
            // 1234562.
            int iCheckDigit = iSumme % 11;
            var validPZN = true;
            // A remainder of 10 fits no single digit: PZN is still set with 0 as its last digit,
            // but the method returns false.
            if (iCheckDigit == 10)
            {
                iCheckDigit = 0;
                validPZN = false;
            }


            PZN = iArtTypNr * 10 + iCheckDigit;
            return validPZN;
        }
        /// <summary>
        /// Konvertiert die PZN in die Interne ArtikelTypNr.
        /// </summary>
        /// <param name="iPZN">PZN</param>
        /// <param name="ArtTypNr">Interne ArtikelTypNr</param>
        /// <returns>true, wenn PZN richtig, false wenn falsch.</returns>
        public static bool TryPZNToArtTypNr(int iPZN, out int ArtTypNr)
        {
            var iSumme = 0;
            int iArtTypNr = iPZN / 10;
            var sArtTypNr = iArtTypNr.ToString("D06");
            //Prüfsumme
            var iFactor = 2;
            for (int i = 0; i < sArtTypNr.Length; i++)
            {
                iSumme += (int)char.GetNumericValue(sArtTypNr[i]) * iFactor++;
                if (iFactor == 8)
                    iFactor = 2;
            }
            int iCheckDigit = iSumme % 11;
            // A remainder of 10 is taken as check digit 0 and accepted, so for such numbers this
            // method returns true where TryArtTypNrToPZN returned false.
            if (iCheckDigit == 10)
                iCheckDigit = 0;

            if (iArtTypNr * 10 + iCheckDigit == iPZN)
            {
                ArtTypNr = iArtTypNr;
                return true;
            }
            // For example, 1234563 fails because the recomputed check digit is 2, and ArtTypNr is
            // set to 0.
            ArtTypNr = 0;
            return false;
        }

        public static bool CheckPZN(int iPZN)
        {
            return TryPZNToArtTypNr(iPZN, out int unused);
        }

        public static bool IsPznCorrect(string code)
        {
            if (int.TryParse(code, out int pzn))
                return CheckPZN(pzn);

            return false;
        }

        public static bool IsPznCorrect(string code, out int pzn)
        {
            // Non-numeric or out-of-range text returns false, and int.TryParse leaves pzn at 0.
            if (int.TryParse(code, out pzn))
                return CheckPZN(pzn);

            return false;
        }
    }
}
