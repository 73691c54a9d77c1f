using System.Windows.Documents;
using ArduinoVP.Lang;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// Ends the loop that it stands in: the nearest LBView_Loop whose loop output leads to it, up
    /// the linker's Parent chain. It has an input and no output, as the program goes on after the
    /// loop.
    /// </summary>
    public class LBView_LoopBreak : LBViewBase
    {
        public LBView_LoopBreak()
        {
            LogicType = LogicBoxType.L_LOOP_BREAK;
        }

        protected override void InitNodeView()
        {
            if (mViewModel == null)
                return;

            InitNodeViewStyle_Structure("MW_LoopBreak", false);
            AddInputConnector(R.getStr("LB_Do"), ConnectorDataType.DO);
        }

        /// <summary>
        /// The loop's box, found through the linkers of the last build; null outside a loop.
        /// </summary>
        private LogicBoxData FindLoop()
        {
            LogicBoxLinker linker = mLogicBox == null ? null : mLogicBox.Linker;
            while (linker != null && linker.Parent != null)
            {
                LogicBoxLinker parent = linker.Parent;
                if (parent.LogicBox.LogicType == LogicBoxType.L_LOOP && parent.DoTrue == linker)
                    return parent.LogicBox;
                linker = parent;
            }
            return null;
        }

        public override string GetZenveVo_ProcessName()
        {
            return "FM_LoopBreakRun";
        }

        public override string GetZenveVo_Init()
        {
            if (TaskID == 0 || ModuleID == 0)
                return ";";
            LogicBoxData loop = FindLoop();
            return string.Format("FM_LoopBreakInit(&gFCModule[{0}], {1});", ModuleID - 1,
                loop == null ? "0" : string.Format("&gFCModule[{0}]", loop.LogicBoxView.ModuleID - 1));
        }

        public override Paragraph GetZenveVo_Source()
        {
            Paragraph p = new Paragraph();
            AddSource_Code(p, "break;");
            return p;
        }

        public override Paragraph GetZenveVo_PythonSource()
        {
            return AddPythonSource_RemoveSemicolon(GetZenveVo_Source());
        }
    }
}
