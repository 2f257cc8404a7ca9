/*
 * Choices for how a Lagerort is labelled: by Code or by Bezeichnung.
 */
using DalsaVia.Resources.Enums;
using DalsaVia.Resources.Lang;

namespace DalsaVia.Resources.Enums
{
    public enum AIT2LagerortLabelEnum
    {
        Code,
        Bezeichnung,
    }
}
