/*
 * Links this box to another LogicBoxManager of the project (a module) and keeps that link across
 * save and load through the manager's UUID. A newly placed box goes through
 * SetLinkLogicBoxManager, which links the given manager or creates one under the first free name
 * and then adds a reference to it. A loaded box goes through InitData, which links the manager
 * whose UUID matches the stored string; SaveData writes that UUID back. The Edit and Info buttons
 * only raise events that carry the linked manager, and their handlers do the work. Generated code
 * points the box at the module's task, and the source views show only a comment with the module's
 * name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ArduinoVP.Events;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// A logic box that runs a custom module: another LogicBoxManager of the project, whose UUID
    /// it stores. Edit opens the module in a tab; Info renames, describes or deletes it.
    /// </summary>
    public class LBView_CustomModule : LBViewBase
    {
        /// <summary>
        /// Data key for the linked manager's UUID in the box's stored data; it is static but not
        /// readonly.
        /// </summary>
        public static string KEY_LB_MANAGER_UUID = "LB_MANAGER_UUID";

        public event EventHandler<LBManagerEventArgs> EditModuleEvent;
        public event EventHandler<LBManagerEventArgs> ChangeModuleInfoEvent;

        /// <summary>
        /// Stays null until SetLinkLogicBoxManager or InitData links a manager; the button events,
        /// the init code and both source views read it and handle null.
        /// </summary>
        private LogicBoxManager mLinkLBManager;

        public LBView_CustomModule()
        {
            LogicType = LogicBoxType.M_CUSTOM_MODULE;
            Button edit = new Button { Content = "Edit", Margin = new Thickness(4) };
            Button info = new Button { Content = "Info", Margin = new Thickness(4) };
            // Both events carry whichever manager is linked when the button is clicked, which can
            // still be null.
            edit.Click += (s, e) => EditModuleEvent?.Invoke(this, new LBManagerEventArgs(mLinkLBManager));
            info.Click += (s, e) => ChangeModuleInfoEvent?.Invoke(this, new LBManagerEventArgs(mLinkLBManager));
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(edit);
            panel.Children.Add(info);
            Content = panel;
        }

        public LogicBoxManager GetLinkLogicBoxManager()
        {
            return mLinkLBManager;
        }

        /// <summary>
        /// Places the module lbMgr; null makes a new module with a name not used yet.
        /// </summary>
        public void SetLinkLogicBoxManager(LogicBoxManager lbMgr)
        {
            // A new name is tried from 1 upward: if the names for 1 and 2 already exist, ix stops
            // at 3.
            if (lbMgr == null)
            {
                int ix = 1;
                while (gDataObj.IsModuleNameExist(R_ModuleName(ix)))
                {
                    ix++;
                }
                lbMgr = gDataObj.GetNewLogicBoxManager(R_ModuleName(ix), true);
            }
            LinkModule(lbMgr);
            // The reference is added on both paths, for a passed manager and for a new one; the
            // load path in InitData links without adding one.
            lbMgr.AddReference();
        }

        /// <summary>
        /// The box shows its module's name, and follows a rename.
        /// </summary>
        private void LinkModule(LogicBoxManager lbMgr)
        {
            mLinkLBManager = lbMgr;
            // Each LinkModule call adds another handler to the manager, so the box's title follows
            // a rename.
            lbMgr.ModuleInfoChanged += (s, e) => ShowModuleName();
            ShowModuleName();
        }

        private void ShowModuleName()
        {
            // With no view model yet there is nothing to update; InitNodeView reads DisplayName
            // itself when it builds the node.
            if (mViewModel != null)
            {
                mViewModel.Name = mLinkLBManager.DisplayName;
                UpdateTitleInfo(false);
            }
        }

        private static string R_ModuleName(int ix)
        {
            return Lang.R.getStr("MW_Module") + " " + ix;
        }

        protected override void InitNodeView()
        {
            if (mViewModel == null)
                return;

            InitNodeViewStyle_Module(mLinkLBManager == null ? "MW_Module" : mLinkLBManager.DisplayName, true, false, false);
        }

        public override void InitData(bool isOnlyUpdateValue)
        {
            base.InitData(isOnlyUpdateValue);
            string uuid = mLogicBox.GetDataString(KEY_LB_MANAGER_UUID);
            // The loop ends at the first match because linking sets mLinkLBManager, and it does
            // nothing for a box that is already linked. If no manager has the stored UUID, the box
            // stays unlinked.
            for (int i = 0; mLinkLBManager == null && i < gDataObj.GetLogicBoxManagerCount(); i++)
            {
                if (gDataObj.GetLogicBoxManager(i).UUID == uuid)
                {
                    LinkModule(gDataObj.GetLogicBoxManager(i));
                }
            }
        }

        public override bool SaveData()
        {
            bool isOk = base.SaveData();
            // The UUID is written only when the base save succeeded and a module is linked;
            // otherwise the stored value is left as it was.
            if (isOk && mLinkLBManager != null)
            {
                mLogicBox.SetDataString(KEY_LB_MANAGER_UUID, mLinkLBManager.UUID);
            }
            return isOk;
        }

        public override string GetZenveVo_ProcessName()
        {
            return "FM_CustomModuleRun";
        }

        public override string GetZenveVo_Init()
        {
            // Without a task, a module id or a linked module, the init is just an empty statement.
            if (TaskID == 0 || ModuleID == 0 || mLinkLBManager == null)
                return ";";
            // The ids start at 1 and the arrays at 0: ModuleID 3 with a module TaskID of 2 gives
            // gFCModule[2] and gFCTask[1].
            return string.Format("FM_CustomModuleInit(&gFCModule[{0}], &gFCTask[{1}]);", ModuleID - 1, mLinkLBManager.TaskID - 1);
        }

        public override Paragraph GetZenveVo_Source()
        {
            Paragraph para = new Paragraph();
            // The C source holds only a comment naming the module; the Python view below does the
            // same with "#".
            para.Inlines.Add(new Run("// " + (mLinkLBManager == null ? "" : mLinkLBManager.DisplayName)));
            return para;
        }

        public override Paragraph GetZenveVo_PythonSource()
        {
            Paragraph para = new Paragraph();
            para.Inlines.Add(new Run("# " + (mLinkLBManager == null ? "" : mLinkLBManager.DisplayName)));
            return para;
        }
    }
}
