/*
 * Lists four directions numbered 0 to 3, plus Null set to -1 below them.
 */
namespace ObraNex.ENA4.Locations
{
    public enum PurgeDirection
    {
        Null = -1,
        Forward = 0,
        Left = 1,
        Right = 2,
        Entrance = 3
    }
}
