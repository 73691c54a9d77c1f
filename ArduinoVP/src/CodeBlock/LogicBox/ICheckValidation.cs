/*
 * Two single-method interfaces: one reports validity, the other refreshes variables.
 */
using System;

namespace ArduinoVP.CodeBlock.LogicBox
{
    interface ICheckValidation
    {
        Boolean CheckValidation();
    }

    interface IUpdateVariable
    {
        void UpdateVariable();
    }
}
