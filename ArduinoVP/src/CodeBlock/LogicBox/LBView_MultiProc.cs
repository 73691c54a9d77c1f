/*
 * Code-generation block that runs several jobs. mJobList holds the LogicBoxData of each job, and
 * only jobs that are non-null and have a view are counted or emitted.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// LBView_MultiProc.xaml 的互動邏輯
    /// </summary>
    public class LBView_MultiProc : LBViewBase
    {
        public List<LogicBoxData> mJobList;

        public LBView_MultiProc ()
        {
            mJobList = new List<LogicBoxData>();
        }

        /// <summary>
        /// Saving always succeeds and does not call the base save.
        /// </summary>
        public override bool SaveData ()
        {
            return true;
        }

        /// <summary>
        /// Counts the jobs that are non-null and have a LogicBoxView; a null list counts as zero.
        /// </summary>
        public int GetValidJobCount ()
        {
            int count = 0;
            if (mJobList == null)
            {
                return count;
            }

            foreach (LogicBoxData item in mJobList)
            {
                if ((item == null) || (item.LogicBoxView == null))
                {
                    continue;
                }
                ++count;
            }
            return count;
        }

        /// <summary>
        /// Skipped jobs are left out of both the count and the ID list. For example, jobs with
        /// ModuleIDs 4 and 7 on module 2 give FM_MultiProcInit(&amp;gFCModule[1],2,4,7);.
        /// </summary>
        public override string GetZenveVo_Init ()
        {
            if (TaskID == 0 || ModuleID == 0)
            {
                return ";";
            }

            string funcStr = "";
            int jobCount = 0;

            foreach (LogicBoxData item in mJobList)
            {
                if ((item == null) || (item.LogicBoxView == null))
                {
                    continue;
                }
                ++jobCount;
                funcStr += "," + item.LogicBoxView.ModuleID.ToString();
            }

            return string.Format("FM_MultiProcInit(&gFCModule[{0}],{1}{2});",
                ModuleID - 1, jobCount, funcStr);
        }
        public override string GetZenveVo_ProcessName ()
        {
            return "FM_MultiProcRun";
        }
        protected override void InitNodeView ()
        {
        }
        public override Paragraph GetZenveVo_Source ()
        {
            Paragraph paragraph = new Paragraph();
            return paragraph;
        }
        /// <summary>
        /// Both source views are empty paragraphs.
        /// </summary>
        public override Paragraph GetZenveVo_PythonSource ()
        {
            return GetZenveVo_Source();
        }

    }
}
