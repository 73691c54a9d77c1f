using System;
using System.Windows;
using System.Windows.Controls;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// The "+" row under the rows of a switch (cases) or condition (terms): AddEvent asks for
    /// one more row.
    /// </summary>
    public class CaseAdd : Button
    {
        public event EventHandler AddEvent;

        public CaseAdd()
        {
            Content = "+";
            Width = 24;
            Margin = new Thickness(4);
            HorizontalAlignment = HorizontalAlignment.Left;
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (AddEvent != null)
            {
                AddEvent(this, EventArgs.Empty);
            }
        }
    }

    public class ConditionAdd : CaseAdd
    {
    }
}
