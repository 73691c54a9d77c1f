/*
 * Pairs a logic box view with a DateTime tick after which the engine's progress handler switches
 * off that view's debug step mark.
 */
using ArduinoVP.CodeBlock.DataType;
using CommUtil;
using NLog;
using System.Windows;
using System.Windows.Controls;
using ArduinoVP;

namespace ArduinoVP.CodeBlock.LogicBox
{
    public class SimulateBlockMark
    {
        public LBViewBase LBView { get; set; }

        public long RemoveTick { get; set; }

        public SimulateBlockMark(LBViewBase lbView, long removeTick)
        {
            LBView = lbView;
            RemoveTick = removeTick;

        }
    }
}
