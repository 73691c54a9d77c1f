/*
 * Carries one logic box view with an event, in the public field mLBView.
 */
using System;
using ArduinoVP.CodeBlock.LogicBox;

namespace ArduinoVP.Events
{
    public class LBViewEventArgs : EventArgs
    {
        public LBViewEventArgs(LBViewBase view)
        {
            mLBView = view;
        }

        public LBViewBase mLBView;
    }
}
