/*
 * Enumerates three window layouts, numbered from one: tab, vertical and horizontal.
 */
namespace ArduinoVP
{
    enum BrivetorWinLayout
    {
        Tab = 1,
        Vertical = 2,
        Horizontal = 3
    };
}
