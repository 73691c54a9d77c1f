/*
 * Enumerates connector sides, with the default value zero meaning Undefined rather than Input or
 * Output.
 */
using System.Windows;

using ArduinoVP.CodeBlock.LogicBox;
using Newtonsoft.Json;
using NLog;

namespace ArduinoVP.CodeBlock.Model
{
    public enum ConnectorType
    {
        Undefined = 0,
        Input = 1,
        Output = 2
    }

    
    
}
