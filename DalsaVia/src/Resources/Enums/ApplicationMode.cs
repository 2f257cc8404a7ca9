/*
 * Which of the two application backends is in use, or Unknown.
 */
namespace DalsaVia.Resources.Enums
{
    public enum ApplicationMode
    {
        AIT,
        AIT2,
        Unknown
    };
}
