/*
 * Stacks two buttons, "+" and "OK", at the right edge of a horizontal strip, and turns their
 * clicks into the AddVarEventHandler and SaveVarEventHandler events that the variable editor
 * listens to.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ArduinoVP.CodeBlock.View
{
    /// <summary>
    /// The Add and Save buttons of the variable editor.
    /// </summary>
    public class VariableEditOperation : StackPanel
    {
        public event EventHandler AddVarEventHandler;
        public event EventHandler SaveVarEventHandler;

        public VariableEditOperation()
        {
            Orientation = Orientation.Horizontal;
            HorizontalAlignment = HorizontalAlignment.Right;
            Button add = new Button { Content = "+", Width = 60, Margin = new Thickness(4) };
            Button save = new Button { Content = "OK", Width = 60, Margin = new Thickness(4) };
            // Each click is re-raised with this panel as the sender, so a handler sees the panel
            // and not the button; with no subscriber the click does nothing.
            add.Click += (s, e) => AddVarEventHandler?.Invoke(this, EventArgs.Empty);
            save.Click += (s, e) => SaveVarEventHandler?.Invoke(this, EventArgs.Empty);
            Children.Add(add);
            Children.Add(save);
        }
    }
}
