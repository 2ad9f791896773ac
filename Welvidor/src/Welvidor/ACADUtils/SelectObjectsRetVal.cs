/*
 * Result of selecting objects; OK is 0, so a default value reads as OK.
 */
namespace Welvidor.ACADUtils
{
    public enum SelectObjectsRetVal
    {
        OK,
        Cancelled,
        Error
    }
}
