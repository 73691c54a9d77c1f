/*
 * Names three horizontal text placements; the enum's default value is Left.
 */
namespace CommUtil
{
    public enum TextAlignment
    {
        Left,
        Right,
        Center
    }
}
