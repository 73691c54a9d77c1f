/*
 * Carries a LogicBoxManager with an event, in the public field mLBManager.
 */
using System;

namespace ArduinoVP.Events
{
    public class LBManagerEventArgs : EventArgs
    {
        public LBManagerEventArgs(LogicBoxManager manager)
        {
            mLBManager = manager;
        }

        public LogicBoxManager mLBManager;
    }
}
