/*
 * Start block of a program or of a module, with one TASK output per task. ModuleFlag, restored
 * from KEY_IS_MODULE in InitData and applied by SetModuleFlag, picks the title and hides the add
 * and delete buttons for modules. InitNodeView rebuilds the connectors and styling, while btnAdd
 * and btnDel add a numbered task output or drop an unconnected one. SaveData writes TaskCount and
 * ModuleFlag back, and the block generates no source code of its own.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// LBView_Start.xaml 的互動邏輯
    /// </summary>
    public partial class LBView_Start : LBViewBase
    {
        /// <summary>
        /// Task 數量
        /// </summary>
        public int TaskCount { get; set; }

        /// <summary>
        /// 模塊旗標
        /// </summary>
        public int ModuleFlag { get; set; }

        /// <summary>
        /// Task 數量 key
        /// </summary>
        public static readonly string KEY_TASK = "LB_START_TASK";

        /// <summary>
        /// 是否為模塊
        /// </summary>
        public static readonly string KEY_IS_MODULE = "LB_IS_MODULE";

        /// <summary>
        /// 初始化
        /// </summary>
        public LBView_Start()
        {
            TaskCount = 0;
            InitializeComponent();

        }

        /// <summary>
        /// 初始化介面
        /// </summary>
        protected override void InitNodeView()
        {
            // With no view model there are no connectors or styling to set up.
            if (mViewModel == null)
            {
                return;
            }
            //起始元件樣式
            if (ModuleFlag == 0)
            {
                mViewModel.Name = Lang.R.getStr("MW_ProgramStart");
                btnAdd.Visibility = System.Windows.Visibility.Visible;
                btnDel.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                mViewModel.Name = Lang.R.getStr("MW_ModuleStart");
                btnAdd.Visibility = System.Windows.Visibility.Hidden;
                btnDel.Visibility = System.Windows.Visibility.Hidden;
            }


            // Connectors are cleared and exactly one task output is added, so each rebuild starts
            // from a single task. TaskCount keeps counting upward from its current value.
            mViewModel.InputConnectors.Clear();
            mViewModel.OutputConnectors.Clear();
            AddTask();

            //塞顏色
            mViewModel.NodeFillBrush = gDataObj.Brush_Structure;
            mViewModel.NodeBorderBrush = gDataObj.Brush_Dark_Structure;

            titleControl.setTitleTextColor(gDataObj.Brush_TitleText_Structure);
            titleControl.setTitleImg(gDataObj.IconTitleStructure);

            //這裡要改字體顏色，否則logic box裡面的defineValue讀回來的時候，字體顏色會變掉
            this.Foreground = gDataObj.Brush_NodeText_Structure;

            // The title is refreshed after Name is set, so it shows the program or module label.
            UpdateTitleInfo(false);
        }

        /// <summary>
        /// 初始化資料
        /// </summary>
        /// <param name="isOnlyUpdateValue">是否更新 value</param>
        public override void InitData(bool isOnlyUpdateValue)
        {
            // The base call loads first. TaskCount and the module flag are then read from
            // mLogicBox, each defaulting to 0.
            base.InitData(isOnlyUpdateValue);
            //初始化類型
            LogicType = LogicBoxType.L_PROGRAM_START;

            //取得累積次數
            TaskCount = mLogicBox.GetDataInt(KEY_TASK, 0);

            //取得是否為模塊
            int intIsModule = mLogicBox.GetDataInt(KEY_IS_MODULE, 0);
            // Only a stored 1 marks a module; any other value, or a missing key, gives a program
            // start.
            SetModuleFlag(intIsModule == 1);
        }

        /// <summary>
        /// 分別預設程式起始到模塊起始
        /// </summary>
        public void SetModuleFlag(bool isModule)
        {
            // ModuleFlag is kept as 0 or 1 because SaveData stores it as an integer and InitData
            // tests for 1.
            if (isModule)
            {
                ModuleFlag = 1;
            }
            else
            {
                ModuleFlag = 0;
            }

            if (ModuleFlag == 0)
            {
                btnAdd.Visibility = System.Windows.Visibility.Visible;
                btnDel.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnAdd.Visibility = System.Windows.Visibility.Hidden;
                btnDel.Visibility = System.Windows.Visibility.Hidden;
            }

            // Button visibility is set even without a view model, but the name and title are
            // updated only once one exists.
            if (mViewModel != null)
            {
                //起始元件樣式
                if (ModuleFlag == 0)
                {
                    mViewModel.Name = Lang.R.getStr("MW_ProgramStart");
                }
                else
                {
                    mViewModel.Name = Lang.R.getStr("MW_ModuleStart");
                }

                UpdateTitleInfo(false);
            }
        }

        /// <summary>
        /// 儲存資料
        /// </summary>
        /// <returns></returns>
        public override bool SaveData()
        {
            // The values are written only after the base save succeeds.
            bool ret = base.SaveData();
            if (ret)
            {
                //設定參數
                mLogicBox.SetDataInt(KEY_TASK, TaskCount);
                mLogicBox.SetDataInt(KEY_IS_MODULE, ModuleFlag);
            }
            return ret;
        }

        /// <summary>
        /// 增加 Task
        /// </summary>
        private void AddTask()
        {
            if (mViewModel == null)
            {
                return;
            }

            //因為會訂閱事件
            //所以會被加進 LogicBox
            var connObj = AddOutputConnector(Lang.R.getStr("LB_Task") + @" " + (++TaskCount), ConnectorDataType.TASK);
            // TaskCount was incremented while the label was built, so with TaskCount 0 the output
            // reads Task 1 and gets TaskID 1. A null result still leaves the count raised.
            if (connObj != null)
            {
                connObj.TaskID = TaskCount;
            }
        }

        /// <summary>
        /// 刪除輸出的Task
        /// </summary>
        private void RemoveFreeTask()
        {
            // With one output or none, nothing is removed, so a start block keeps at least one
            // task.
            if (mViewModel == null || mViewModel.OutputConnectors.Count <= 1)
            {
                return;
            }

            //移除第一個未連接的 Output
            ConnectorViewModel freeObj = null;
            // Outputs are scanned in order and the first unconnected one is removed; if all are
            // connected, nothing happens. TaskCount is not lowered, so later tasks keep higher
            // numbers.
            for (int i = 0; i < mViewModel.OutputConnectors.Count; ++i)
            {
                var obj = mViewModel.OutputConnectors[i];

                if (!obj.IsConnected)
                {
                    freeObj = obj;
                    break;
                }
            }

            if (freeObj != null)
            {
                //移除
                RemoveOutputConnector(freeObj.UUID);
            }
        }

        private void btnAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Adding is allowed only while LinkNodeViewModel is set, and the border brush is set
            // again after the new output is added.
            if (LinkNodeViewModel != null)
            {
                AddTask();
                //塞顏色
                mViewModel.NodeBorderBrush = gDataObj.Brush_Dark_Structure;
            }
        }

        private void btnDel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RemoveFreeTask();
        }

        /// <summary>
        /// 此邏輯功能使用的執行函數
        /// </summary>
        /// <returns></returns>
        public override string GetZenveVo_ProcessName()
        {
            return "FM_StartRun";
        }

        /// <summary>
        /// 初始化程式碼
        /// </summary>
        /// <returns></returns>
        public override string GetZenveVo_Init()
        {
            // A lone semicolon serves as an empty C statement because the start block has no init.
            return ";";
        }

        /// <summary>
        /// 取得此功能要產生的程式碼
        /// </summary>
        /// <returns></returns>
        public override Paragraph GetZenveVo_Source()
        {
            Paragraph paragraph = new Paragraph();
            return paragraph;
        }

        /// <summary>
        /// 取得此功能要產生的 Python 程式碼
        /// </summary>
        /// <returns></returns>
        public override Paragraph GetZenveVo_PythonSource()
        {
            // The empty C paragraph is passed through AddPythonSource_RemoveSemicolon for the
            // Python view.
            return AddPythonSource_RemoveSemicolon(GetZenveVo_Source());
        }
    }
}
