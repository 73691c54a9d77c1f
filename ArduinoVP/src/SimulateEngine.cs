/*
 * Runs the block program on a BackgroundWorker. SimStart copies the variables into private
 * dictionaries and builds one SimulateTaskStatus per task linker. The worker loop then calls
 * RunTaskProcess for every task about every 100 ms, and each call runs one block step. Each
 * executed block is queued as a mark. The worker reports progress and waits up to a second while
 * the handler shows new marks and expires old ones. Pause, single step, stop and reset work
 * through shared flags and cancellation, and custom module tasks run only while
 * SetCustomModuleRunning has enabled them.
 */
using ArduinoVP.CodeBlock.DataType;
using ArduinoVP.CodeBlock.LogicBox;
using CommUtil;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;

namespace ArduinoVP
{
    /// <summary>
    /// Codes returned by SimulateProcess. RunTaskProcess maps TRUE and FALSE to DoTrue and DoFalse,
    /// NEXT to DoNext, and BREAK to leaving the innermost loop. WAIT keeps the same block without
    /// re-initialising it. UNKNOW matches no branch, so the active linker stays unchanged.
    /// </summary>
    public class SimulateResult
    {
        public const int SIM_RES_UNKNOW = 0;
        public const int SIM_RES_TRUE = -1;
        public const int SIM_RES_FALSE = -2;
        public const int SIM_RES_NEXT = -3;
        public const int SIM_RES_BREAK = -4;
        public const int SIM_RES_WAIT = -5;

        //1以上的值用来表示 switch case 的index

        public const int SIM_RES_SWITCH_1 = 1;
        public const int SIM_RES_SWITCH_2 = 2;

    }

    /// <summary>
    /// Per-task execution state: the block being run, a stack of pending continuations, and a stack
    /// of the loops currently entered.
    /// </summary>
    public class SimulateTaskStatus
    {
        public int ID { get; set; }

        public RunTaskResult LastRunTaskResult { get; set; } = RunTaskResult.RTR_Running;

        public bool IsCustomModuleRunning { get; set; }

        public LogicBoxLinker StartLinker { get; set; }

        public LogicBoxLinker ActiveLinker { get; set; }

        /// <summary>
        /// Absolute DateTime tick; until it passes, RunTaskProcess returns at once with RTR_Delay.
        /// </summary>
        public long TimerWait { get; set; }

        /// <summary>
        /// Used as a stack: continuations are pushed at the end and popped from the end when a
        /// branch runs out.
        /// </summary>
        public List<LogicBoxLinker> LinkerNextQueue { get; set; } = new List<LogicBoxLinker>();

        /// <summary>
        /// Entered loops, innermost last; RunTaskProcess checks IndexOf before adding, so a loop
        /// appears at most once.
        /// </summary>
        public List<LogicBoxLinker> LinkerLoopQueue { get; set; } = new List<LogicBoxLinker>();

        /// <summary>
        /// Innermost entered loop, or null when no loop is active.
        /// </summary>
        public LogicBoxLinker GetActiveLoopLinker()
        {
            LogicBoxLinker currL = null;
            if (LinkerLoopQueue.Count > 0)
            {
                currL = LinkerLoopQueue.Last<LogicBoxLinker>();
            }
            return currL;
        }

    }

    public class SimulateEngine
    {
        private static CommonDataObj gDataObj = CommonDataObj.GetInstance();

        /// <summary>
        /// Name to VariableObj, used to resolve names in the string overload of
        /// SetSimVariableValue.
        /// </summary>
        private Dictionary<string, VariableObj> mSim_VarObjDict = new Dictionary<string, VariableObj>();

        /// <summary>
        /// Name to current simulated value; writes during a run go here, not to VariableObj.Value.
        /// </summary>
        private Dictionary<string, string> mSim_VarValueDict = new Dictionary<string, string>();


        private static Logger mLogger = LogManager.GetCurrentClassLogger();

        public ISimulateHardware HW_Console { get; set; } = null;

        /// <summary>
        /// Set when the worker loop exits; SimStop waits on it.
        /// </summary>
        private ManualResetEvent mSimEngineFinishEvent = new ManualResetEvent(false);

        /// <summary>
        /// Built by InitTaskLinker before the worker starts, then read by the worker thread.
        /// </summary>
        private List<SimulateTaskStatus> mTaskStatusList = new List<SimulateTaskStatus>();

        /// <summary>
        /// Null entries are skipped; a repeated variable name would make Dictionary.Add throw.
        /// </summary>
        private void InitVariable()
        {
            mSim_VarObjDict.Clear();
            mSim_VarValueDict.Clear();
            int count = gDataObj.GetTotalVariableCount();
            VariableObj varObj = null;
            for (int i=0; i < count; i++)
            {
                varObj = gDataObj.GetVariableByIx(i);
                if (varObj != null)
                {
                    mSim_VarObjDict.Add(varObj.Name, varObj);
                    mSim_VarValueDict.Add(varObj.Name, varObj.Value);
                }
            }
        }

        /// <summary>
        /// Constants return their own Value and never touch the dictionary; a non-constant name not
        /// loaded by InitVariable throws KeyNotFoundException.
        /// </summary>
        public string GetSimVariableValue(VariableObj varObj)
        {
            if (varObj == null) { return ""; }
            if (varObj.IsConst) { return varObj.Value; }
            return mSim_VarValueDict[varObj.Name];
        }

        public int GetSimVariableValueInt(VariableObj varObj)
        {
            return StringUtil.ParseInt32(GetSimVariableValue(varObj), 0);
        }

        /// <summary>
        /// Null and constant targets are ignored; the indexer adds the key if it is missing.
        /// </summary>
        public void SetSimVariableValue(VariableObj varObj, string val)
        {
            if (varObj == null || varObj.IsConst) { return; }
            mSim_VarValueDict[varObj.Name] = val;
        }

        /// <summary>
        /// Unknown names are ignored, because TryGetValue leaves varObj null.
        /// </summary>
        public void SetSimVariableValue(string varName, string val)
        {
            if (StringUtil.IsStrNull(varName)) { return; }
            VariableObj varObj;
            mSim_VarObjDict.TryGetValue(varName, out varObj);
            if (varObj != null)
            {
                SetSimVariableValue(varObj, val);
            }
        }


        private BackgroundWorker mSimEngineWorker;

        /// <summary>
        /// Read by the worker thread without a lock; while true, the worker idles instead of
        /// stepping tasks.
        /// </summary>
        private bool mIsSimEnginePause = false;

        /// <summary>
        /// Number of passes the worker may still run while paused; SimDebugStep sets it to 1.
        /// </summary>
        private int mDoSimDebugStep = 0;

        /// <summary>
        /// If a paused run exists, this only resumes it and keeps all task and variable state.
        /// Otherwise any existing run is stopped and everything is rebuilt. Variables and tasks
        /// must be initialised before RunWorkerAsync, because DoWork reads the task count once at
        /// start.
        /// </summary>
        public void SimStart()
        {
            if (mSimEngineWorker != null)
            {
                if (mIsSimEnginePause)
                {
                    mIsSimEnginePause = false;
                    return;
                }
                SimStop();
            }

            mIsSimEnginePause = false;
            InitVariable();
            InitTaskLinker();
            // Cleared so that SimStop waits for this run's exit, not an earlier one.
            mSimEngineFinishEvent.Reset();
            mSimEngineWorker = new BackgroundWorker();
            mSimEngineWorker.DoWork += MSimEngineWorker_DoWork;
            mSimEngineWorker.ProgressChanged += MSimEngineWorker_ProgressChanged;
            mSimEngineWorker.WorkerSupportsCancellation = true;
            mSimEngineWorker.WorkerReportsProgress = true;
            mSimEngineWorker.RunWorkerAsync();
        }

        /// <summary>
        /// IDs are 1-based in list order, which is the id SetCustomModuleRunning matches. The first
        /// block of each task gets SimulateInit before its first step.
        /// </summary>
        private void InitTaskLinker()
        {
            List<LogicBoxLinker> taskLinkerList = gDataObj.GetTaskLinkers();
            mTaskStatusList.Clear();

            for (int i=0; i < taskLinkerList.Count; i++)
            {
                LogicBoxLinker tsLinker = taskLinkerList[i];
                if (tsLinker.LogicBox.LogicBoxView != null)
                {
                    tsLinker.LogicBox.LogicBoxView.SimulateInit(this);
                }

                SimulateTaskStatus ts = new SimulateTaskStatus();
                ts.ID = i+1;
                ts.StartLinker = tsLinker;
                ts.ActiveLinker = tsLinker;
                mTaskStatusList.Add(ts);
            }
        }


        /// <summary>
        /// BackgroundWorker raises this through the SynchronizationContext captured at start, so it
        /// runs on the UI thread when SimStart is called from it.
        /// </summary>
        private void MSimEngineWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 1)
            {
                long currTicks = DateTime.Now.Ticks;

                //先判斷tick時間到了要將顯示 disable 的
                if (mRemoveSimRunningMarkList.Count > 0)
                {
                    // Walks backwards so RemoveAt does not skip the element after a removed one.
                    for (int i = mRemoveSimRunningMarkList.Count - 1; i >= 0; i--)
                    {
                        SimulateBlockMark dbgMark = mRemoveSimRunningMarkList[i];
                        // A mark is moved to this list right after being shown, so it stays lit at
                        // least until its RemoveTick. For example, a block with no wait gets
                        // RemoveTick equal to its start tick and goes dark on the next progress
                        // report.
                        if (currTicks > dbgMark.RemoveTick)
                        {
                            dbgMark.LBView.EnableDebugStepMark(false);
                            mRemoveSimRunningMarkList.RemoveAt(i);
                        }

                    }
                }

                //再判斷目前顯示 debug step 的 mark
                if (mSimRunningMarkList != null)
                {
                    // Same lock RunTaskProcess takes when adding marks from the worker thread.
                    lock (mSimRunningMarkList)
                    {
                        foreach (SimulateBlockMark dbgMark in mSimRunningMarkList)
                        {
                            dbgMark.LBView.EnableDebugStepMark(true);
                            mRemoveSimRunningMarkList.Add(dbgMark);
                        }
                        mSimRunningMarkList.Clear();
                    }
                }

                //通知等圖形處理完成
                mWaitDebugMarkFinishEvent.Set();
            }
        }

        /// <summary>
        /// 開始執行Linker Block 圖形程式
        /// </summary>
        /// <param name="simEng"></param>
        /// <param name="ts"></param>
        /// <param name="sbMarkList"></param>
        public static void RunTaskProcess(SimulateEngine simEng, SimulateTaskStatus ts, List<SimulateBlockMark> sbMarkList)
        {
            // Each call does one step: it runs the active block once, then chooses the next
            // linker.
            long currTime = DateTime.Now.Ticks;
            if (currTime < ts.TimerWait)
            {
                ts.LastRunTaskResult = RunTaskResult.RTR_Delay;
                return;
            }

            // A custom module task stays idle until enabled; LastRunTaskResult is left as it was.
            if (ts.StartLinker.IsCustomModule && !ts.IsCustomModuleRunning)
            {
                return;
            }

            ts.LastRunTaskResult = RunTaskResult.RTR_Running;
            int sr = SimulateResult.SIM_RES_UNKNOW;
            bool isDoNext = true;

            bool isTaskBreak = false;

            if (ts.ActiveLinker.LogicBox != null && ts.ActiveLinker.LogicBox.LogicBoxView != null)
            {
                int waitTimeUS = 0;
                // SimulateProcess may set waitTimeUS and returns a SimulateResult code or a case
                // index.
                sr = ts.ActiveLinker.LogicBox.LogicBoxView.SimulateProcess(simEng, sbMarkList, ref waitTimeUS);

                if (ts.ActiveLinker.LogicBox.LogicBoxView != null && ts.ActiveLinker.LogicBox.LogicBoxView.GetType() != typeof(LBView_MultiProc))
                {
                    // the UI thread takes the marks from this list, under the same lock
                    lock (sbMarkList)
                    {
                        // Marks skip LBView_MultiProc views; the mark expires at the same tick the
                        // task's delay ends.
                        sbMarkList.Add(new SimulateBlockMark(ts.ActiveLinker.LogicBox.LogicBoxView, currTime + (waitTimeUS * 10000L)));
                    }
                }

                // Example: waitTimeUS 200 gives TimerWait = currTime + 2,000,000 ticks (200 ms in
                // DateTime ticks). The active linker has already advanced, so the pause falls
                // before the next block runs.
                if (waitTimeUS > 0)
                {
                    ts.TimerWait = currTime + (waitTimeUS * 10000L);
                }
            }

            if (sr == SimulateResult.SIM_RES_NEXT)
            {
                // A loop returning NEXT is finished, so it leaves the loop stack.
                if (ts.ActiveLinker.LogicBox.LogicType == LogicBoxType.L_LOOP)
                {
                    ts.LinkerLoopQueue.Remove(ts.ActiveLinker);
                }
                ts.ActiveLinker = ts.ActiveLinker.DoNext;
            }
            else
            {
                // Kept because ActiveLinker is overwritten below, but the queue updates need the
                // block that just ran.
                LogicBoxLinker tempLinker = ts.ActiveLinker;

                if (sr == SimulateResult.SIM_RES_TRUE)
                {
                    ts.ActiveLinker = tempLinker.DoTrue;
                }
                else if (sr == SimulateResult.SIM_RES_FALSE)
                {
                    ts.ActiveLinker = tempLinker.DoFalse;
                }
                else if (sr == SimulateResult.SIM_RES_BREAK)
                {
                    // Pops the innermost loop. It then drops the loop's own queued re-entry and
                    // every continuation pushed after it, so pending work inside the loop is
                    // abandoned. With no loop, IndexOf(null) finds nothing, because only non-null
                    // linkers are queued. The task then breaks back to StartLinker.
                    LogicBoxLinker loopLinker = null;
                    isTaskBreak = true;                    

                    if(ts.LinkerLoopQueue.Count > 0)
                    {
                        int loopIx = ts.LinkerLoopQueue.Count - 1;
                        loopLinker = ts.LinkerLoopQueue[loopIx];
                        ts.LinkerLoopQueue.RemoveAt(loopIx);
                    }
                    
                    int foindLoopIx = ts.LinkerNextQueue.IndexOf(loopLinker);
                    if (foindLoopIx >= 0)
                    {
                        //找到break loop 後，把這個 loop 和game loop 間還未執行的都移除
                        for (int i=ts.LinkerNextQueue.Count - 1; i >= foindLoopIx; i--)
                        {
                            ts.LinkerNextQueue.RemoveAt(i);
                        }
                    }

                    if (loopLinker != null)
                    {
                        ts.ActiveLinker = loopLinker.DoNext;
                    }
                    else
                    {
                        ts.ActiveLinker = null;
                    }
                    

                }
                else if (sr == SimulateResult.SIM_RES_WAIT)
                {
                    // The active linker stays the same. SimulateInit is skipped and DoNext is not
                    // queued, so the same block continues on the next pass.
                    isDoNext = false;                    
                }
                else if (sr > 0)
                {
                    // Case indices are 1-based: sr 2 selects DoCasesList[1]. An index past the
                    // list logs an error and ends the branch.
                    if (sr > tempLinker.DoCasesList.Count)
                    {
                        mLogger.Error("SIMULATE: switch index over list. sr:{0}, C:{1}", sr, tempLinker.DoCasesList.Count);
                        ts.ActiveLinker = null;
                    }
                    else
                    {
                        ts.ActiveLinker = tempLinker.DoCasesList[sr - 1];
                    }
                }
                

                // A loop pushes itself so that when its body branch ends, the pop returns to the
                // loop. Any other block queues its DoNext so execution resumes after it once the
                // chosen branch runs out.
                if (tempLinker.LogicBox.LogicType == LogicBoxType.L_LOOP)
                {
                    ts.LinkerNextQueue.Add(tempLinker);
                    if (ts.LinkerLoopQueue.IndexOf(tempLinker) < 0)
                    {
                        ts.LinkerLoopQueue.Add(tempLinker);
                    }                    
                }
                else if (tempLinker.DoNext != null && isDoNext)
                {
                    ts.LinkerNextQueue.Add(tempLinker.DoNext);
                }

            }



            // The chosen branch ran out.
            if (ts.ActiveLinker == null)
            {
                if (isTaskBreak)
                {
                    mLogger.Debug("SIMULATE: Task ID:{0} Break!", ts.ID);

                    // A break in a custom module ends and disables the module with RTR_End. An
                    // ordinary task reports RTR_Break. Both restart at StartLinker.
                    if (ts.IsCustomModuleRunning)
                    {
                        ts.IsCustomModuleRunning = false;
                        isDoNext = false;
                        ts.LastRunTaskResult = RunTaskResult.RTR_End;
                    }
                    else
                    {
                        ts.LastRunTaskResult = RunTaskResult.RTR_Break;
                    }

                    ts.ActiveLinker = ts.StartLinker; //因為break後，所以回到頭

                }
                //繼續執行下一個 task job
                else if (ts.LinkerNextQueue.Count > 0)
                {
                    // Resumes the most recently queued continuation.
                    int lastIx = ts.LinkerNextQueue.Count - 1;
                    ts.ActiveLinker = ts.LinkerNextQueue[lastIx];
                    ts.LinkerNextQueue.RemoveAt(lastIx);

                    // A loop reached again from the stack is not passed to SimulateInit, unlike a
                    // block reached fresh.
                    if (ts.ActiveLinker == ts.GetActiveLoopLinker())
                    {
                        isDoNext = false;
                    }
                }
                else
                {
                    // Nothing is pending. An ordinary task starts over on its next pass, while a
                    // custom module is disabled until enabled again.
                    mLogger.Debug("SIMULATE: Task ID:{0} Finished!", ts.ID);

                    if (ts.IsCustomModuleRunning)
                    {
                        ts.IsCustomModuleRunning = false;
                        isDoNext = false;
                    }

                    ts.LastRunTaskResult = RunTaskResult.RTR_End;
                    ts.ActiveLinker = ts.StartLinker; //重新開始
                }

                
            }

            // Prepares the block that will run on a later pass. This is skipped for WAIT, for a
            // re-entered loop, and for an ended custom module.
            if (isDoNext && ts.ActiveLinker.LogicBox != null && ts.ActiveLinker.LogicBox.LogicBoxView != null)
            {
                ts.ActiveLinker.LogicBox.LogicBoxView.SimulateInit(simEng);
            }

        }
        

        /// <summary>
        /// Filled by the worker under its own lock and emptied by the progress handler.
        /// </summary>
        private List<SimulateBlockMark> mSimRunningMarkList = new List<SimulateBlockMark>();
        /// <summary>
        /// Touched only in the progress handler.
        /// </summary>
        private List<SimulateBlockMark> mRemoveSimRunningMarkList = new List<SimulateBlockMark>();


        /// <summary>
        /// Reset before ReportProgress and set by the handler, so the worker pauses until the marks
        /// are drawn.
        /// </summary>
        private ManualResetEvent mWaitDebugMarkFinishEvent = new ManualResetEvent(false);


        private void MSimEngineWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker ctrlWorker = sender as BackgroundWorker;
            if (ctrlWorker == null ) { return; }

            // Read once per run, so tasks added later are not stepped.
            int taskCount = mTaskStatusList.Count;

            while (!ctrlWorker.CancellationPending)
            {
                //pause 的狀態直接sleep跳過
                if (mIsSimEnginePause && mDoSimDebugStep == 0)
                {
                    Thread.Sleep(100);
                    continue;
                }

                // Lets exactly one pass through while paused; on the next loop the pause check
                // sleeps again.
                if (mDoSimDebugStep > 0)
                {
                    mDoSimDebugStep--;
                }

                // Every task gets one step per pass, in ID order.
                for (int i = 0; i < taskCount;++i)
                {
                    RunTaskProcess(this, mTaskStatusList[i], mSimRunningMarkList);
                    if (ctrlWorker.CancellationPending)
                    {
                        break;
                    }
                }

                if (ctrlWorker.CancellationPending)
                { break; }

                // The wait ends after 1000 ms even if the handler has not run. This lets the
                // worker reach the cancellation check when SimStop is blocking the handler's
                // thread.
                if (mSimRunningMarkList.Count > 0)
                {
                    mWaitDebugMarkFinishEvent.Reset();
                    ctrlWorker.ReportProgress(1);
                    mWaitDebugMarkFinishEvent.WaitOne(1000);
                }

                // Together with the mark wait, this paces a run at no more than about ten passes a
                // second.
                Thread.Sleep(100);
            }
            // Releases SimStop's wait.
            mSimEngineFinishEvent.Set();

        }

        /// <summary>
        /// Has no effect without a worker. The worker keeps looping but idles.
        /// </summary>
        public void SimPause()
        {
            if (mSimEngineWorker != null)
            {
                mIsSimEnginePause = true;
            }
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending. The worker exits at its next check, and the
        /// wait here gives up after 5000 ms. The reference is dropped even on timeout, so the next
        /// SimStart builds a new worker.
        /// </summary>
        public void SimStop()
        {
            if (mSimEngineWorker != null)
            {
                mSimEngineWorker.CancelAsync();
                mSimEngineFinishEvent.WaitOne(5000);
                mSimEngineWorker = null;
            }
        }

        /// <summary>
        /// 副頁面呼叫debug的一次的Step
        /// </summary>
        public void SimDebugStep()
        {
            // Ignored unless paused; allows one pass.
            if (mIsSimEnginePause)
            {
                mDoSimDebugStep = 1;
            }
        }

        public void Reset()
        {
            // Stops first so the worker no longer reads the lists cleared below; SimStart rebuilds
            // them.
            SimStop();

            mSim_VarObjDict.Clear();
            mSim_VarValueDict.Clear();

            mIsSimEnginePause = false;

            mDoSimDebugStep = 0;

            mTaskStatusList.Clear();
        }


        /// <summary>
        /// Matches the 1-based IDs from InitTaskLinker and returns the matched task, or null if
        /// there is none. RunTaskProcess clears the flag itself when the module ends or breaks.
        /// </summary>
        public SimulateTaskStatus SetCustomModuleRunning(int id, bool isEn)
        {
            
            if (mTaskStatusList.Count <= 0)
            {
                return null;
            }

            foreach(SimulateTaskStatus ts in mTaskStatusList)
            {
                if (ts.ID == id)
                {
                    ts.IsCustomModuleRunning = isEn;
                    return ts;
                }
            }

            return null;
        }

    }
}
