/*
 * Options for showing SollBestand: not at all, for all locations, or for the current one.
 */
using DalsaVia.Resources.Lang;

namespace DalsaVia.Resources.Enums
{
    public enum AIT2SollBestandAnzeigenEnum
    {
        NichtAnzeigen,
        AlleLagerorte,
        AktuellerLagerort
    }
}
