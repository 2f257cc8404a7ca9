/*
 * Without explicit values, AIT is 0 and AIT2 is 1, so reordering the members changes the numbers.
 */
namespace AIT2.Poco.Tools
{
    public enum AIT2DataServiceModeEnum
    {
        AIT,
        AIT2,
    }
}
