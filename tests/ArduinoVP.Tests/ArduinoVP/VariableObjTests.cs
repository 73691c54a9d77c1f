/*
 * Checks the C source text VariableObj writes for variables and constants. It covers names built
 * from a shared UID counter, declarations and initial assignments per type, string escaping and
 * the 16-bit integer range check. The first test depends on SetVarID setting that counter before
 * any object is made.
 */
using ArduinoVP.CodeBlock.DataType;
using Xunit;

namespace ArduinoVP.Tests.ArduinoVPTests
{
    // J12, J13, J19: how variables and constants appear in the generated source
    public class VariableObjTests
    {
        [Fact]
        public void VariablesAreNamedByUidAndDeclared()
        {
            // After SetVarID(0x19) the next three user variables get 0x1A, 0x1B and 0x1C, written
            // as four hex digits: gVar_001A, gVar_001B, gVar_001C.
            VariableObj.SetVarID(0x19);
            VariableObj count = new VariableObj("count", DataTypeEnum.Integer, false) { Value = "x7" };
            VariableObj text = new VariableObj("msg", DataTypeEnum.String, false) { Value = "hi" };
            VariableObj path = new VariableObj("path", DataTypeEnum.String, false) { Value = "say \"C:\\\"" };
            // The flag true makes the name come from the variable name itself,
            // gVar_PROJECT_COURSE, rather than from the UID.
            VariableObj course = new VariableObj("PROJECT_COURSE", DataTypeEnum.Integer, true);

            Assert.Equal("gVar_001A", count.GetCodeVariable());
            Assert.Equal("gVar_PROJECT_COURSE", course.GetCodeVariable());
            // The non-numeric Value "x7" still gives 0 in both the declaration and the initial
            // assignment.
            Assert.Equal("int16_t gVar_001A=0;", count.GetCodeDeclaration());
            Assert.Equal("gVar_001A=0;", count.GetCodeInitial());
            Assert.Equal("char* gVar_001B=NULL;", text.GetCodeDeclaration());
            Assert.Equal("gVar_001B=strdup(\"hi\");", text.GetCodeInitial());
            // The value say "C:\" is written as a C string literal with its quotes and backslash
            // escaped.
            Assert.Equal("gVar_001C=strdup(\"say \\\"C:\\\\\\\"\");", path.GetCodeInitial());
            Assert.Equal("gVar_001A", count.GetCodeVariable_IntType());
            // A string variable has no integer form, so this returns an empty string.
            Assert.Equal("", text.GetCodeVariable_IntType());

            // Assigning UID 0x40 moves the shared counter past it, so the next new object gets
            // 0x41.
            VariableObj loaded = new VariableObj { UID = 0x40 };
            Assert.Equal(0x41u, new VariableObj().UID);
            Assert.True(loaded.IsUID_Match(new VariableObj { UID = 0x40 }));
        }

        [Fact]
        public void ConstantsAreWrittenAsValues()
        {
            VariableObj speed = new VariableObj { IsConst = true, Value = "100" };
            VariableObj word = new VariableObj { IsConst = true, Type = DataTypeEnum.String, Value = "go" };

            Assert.Equal("100", speed.GetCodeVariableOrConst());
            Assert.Equal("\"go\"", word.GetCodeVariableOrConst());
            word.Value = "a\\b";
            Assert.Equal("\"a\\\\b\"", word.GetCodeVariableOrConst());
            Assert.Equal("100", speed.GetCodeVariable_IntType());
            // A string constant has no integer form, so the given fallback 5 is written instead.
            Assert.Equal("5", word.GetCodeVariable_IntType(5));
            Assert.Equal(100, speed.GetIntValue());
            // The accepted range is that of int16_t: 32767 passes, 32768 and -32769 fail.
            Assert.True(VariableObj.IsIntegerValidate(32767));
            Assert.False(VariableObj.IsIntegerValidate(32768));
            Assert.False(VariableObj.IsIntegerValidate(-32769));
        }
    }
}
