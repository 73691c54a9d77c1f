/*
 * Holds, in one lazily made instance, the state the editor shares: the project's logic-box
 * managers, variable list and user-code boxes, the Arduino and per-ID Brivetor links, window
 * references, and the brushes, icons and font the nodes draw with. A project is the manager list
 * plus the variable list. SaveSerialize writes both to one binary file, LoadSerialize reads them
 * back after Reset, and a SHA-256 of that same output tells whether the project changed since it
 * was saved or opened. The combo-box helpers turn listed variables and typed constants into
 * VariableObj values for the box views. BuildZenveVo numbers tasks and modules through
 * GetTaskLinkers, validates every box, and writes the C source for the board.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ArduinoVP.CodeBlock.DataType;
using ArduinoVP.CodeBlock.LogicBox;
using ArduinoVP.CodeBlock.GameModules;
using ArduinoVP.Zenvevo;
using CommUtil;
using Newtonsoft.Json;

namespace ArduinoVP
{
    /// <summary>
    /// The program's shared state: the work directories, the project (its logic-box managers,
    /// variables and user code), the serial and server links, and the look of the nodes.
    /// </summary>
    public class CommonDataObj
    {
        private static CommonDataObj gInstance;

        public static CommonDataObj GetInstance()
        {
            // The instance is made on the first call, and every later call returns that same
            // object.
            if (gInstance == null)
            {
                gInstance = new CommonDataObj();
            }
            return gInstance;
        }

        #region ### 工作目錄 ###
        /// <summary>
        /// Any trailing slash of the base directory is trimmed, so the folder names below can be
        /// added with a single backslash.
        /// </summary>
        public static readonly string WORK_DIR = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        public static readonly string BUILD_DIR = WORK_DIR + "\\build";
        public static readonly string GAME_DIR = WORK_DIR + "\\game";
        public static readonly string LOG_DIR = WORK_DIR + "\\log";
        public static readonly string FIRMWARE_DIR = WORK_DIR + "\\firmware";

        public const int DEFAULT_BRIVETOR_COMMAND_TIMEOUT = 30;
        public const int DEFAULT_BRIVETOR_BUILD_TIMEOUT = 120;

        /// <summary>
        /// The build, game and log folders must stand beside the program; the build and log ones
        /// are made when missing, the game folder ships with the program.
        /// </summary>
        public bool CheckWorkDirecotry()
        {
            // Any exception while creating a folder is reported as false, the same result as a
            // missing game folder.
            try
            {
                IOUtil.CreateDirector(BUILD_DIR, true);
                IOUtil.CreateDirector(LOG_DIR, true);
                return Directory.Exists(GAME_DIR);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string GetBuildFileName()
        {
            return BUILD_DIR + "\\zenvevo.c";
        }

        public void ForceRemoveBuildFile()
        {
            try
            {
                // File.Delete does not throw when the file is absent. Other failures, such as a
                // locked file, are swallowed, so the call never throws.
                File.Delete(GetBuildFileName());
            }
            catch (Exception)
            {
                //ignored
            }
        }

        public string GetDownloadFileName()
        {
            return BUILD_DIR + "\\zenvevo.hex";
        }

        /// <summary>
        /// The board's init firmware, installed with the kit.
        /// </summary>
        public string GetDownloadInitFileName()
        {
            return FIRMWARE_DIR + "\\init.hex";
        }
        #endregion

        #region ### 通訊 ###
        public ArduinoCommManager ArduinoCommMgr { get; set; }
        public bool IsArduinoVariableSync { get; set; }

        private Dictionary<int, BrivetorComm> mBrivetorCommMap = new Dictionary<int, BrivetorComm>();

        public BrivetorComm GetBrivetorComm(int id)
        {
            // TryGetValue leaves comm null when no link is registered under the ID, so callers get
            // null rather than an exception.
            BrivetorComm comm;
            mBrivetorCommMap.TryGetValue(id, out comm);
            return comm;
        }

        public void AddBrivetorComm(BrivetorComm comm)
        {
            // The map is keyed by the link's UID, so adding a second link with the same UID
            // replaces the first.
            mBrivetorCommMap[comm.UID] = comm;
        }

        public void RemoveBrivetorComm(int id)
        {
            // Removing an ID that is not in the map does nothing.
            mBrivetorCommMap.Remove(id);
        }

        public void BrivetorCommStop(int id)
        {
            BrivetorComm comm = GetBrivetorComm(id);
            // An unknown ID is ignored, so stopping a link that was already removed is harmless.
            if (comm != null)
            {
                comm.NotifyStop();
            }
        }
        #endregion

        #region ### 視窗 ###
        public PreviewFloatForm BrivetorProgramPreviewForm { get; set; }
        public GameBaseWindow GameWindow { get; set; }
        public double CurrentBrivetorScale { get; set; } = 1;
        #endregion

        #region ### 外觀 ###
        /// <summary>
        /// These two brushes are static and shared by every control. An error is shown only through
        /// the border colour, and ShowControlOK restores a transparent border.
        /// </summary>
        public static Brush BRUSH_ERROR = Brushes.Red;
        public static Brush BRUSH_NORMAL = Brushes.Transparent;

        public static void ShowControlError(Control ctrl)
        {
            ctrl.BorderBrush = BRUSH_ERROR;
        }

        public static void ShowControlOK(Control ctrl)
        {
            ctrl.BorderBrush = BRUSH_NORMAL;
        }

        private static Brush NewBrush(uint argb)
        {
            // The top byte is the alpha and the next three are red, green and blue. For example,
            // 0x80FF0000 gives A=128, R=255, G=0, B=0.
            SolidColorBrush brush = new SolidColorBrush(Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
            // Freezing makes the brush unmodifiable, so one instance can be shared by every node
            // and used from any thread.
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// These getter-only brushes are built once when the instance is made, and every node reads
        /// the same objects.
        /// </summary>
        public Brush Brush_Structure { get; } = NewBrush(0xFFF5A623);
        public Brush Brush_Operator { get; } = NewBrush(0xFF7ED321);
        public Brush Brush_Function { get; } = NewBrush(0xFF4A90E2);
        public Brush Brush_Module { get; } = NewBrush(0xFFBD10E0);
        public Brush Brush_Variable { get; } = NewBrush(0xFFD0021B);
        public Brush Brush_Game { get; } = NewBrush(0xFF50E3C2);
        public Brush Brush_Dark_Structure { get; } = NewBrush(0xFFB3781A);
        public Brush Brush_Dark_Module { get; } = NewBrush(0xFF7F0B97);
        public Brush Brush_Dark_Function { get; } = NewBrush(0xFF2F619B);
        public Brush Brush_Dark_Operator { get; } = NewBrush(0xFF559316);
        public Brush Brush_TitleText_Structure { get; } = Brushes.White;
        public Brush Brush_TitleText_Module { get; } = Brushes.White;
        public Brush Brush_TitleText_Function { get; } = Brushes.White;
        public Brush Brush_TitleText_Operator { get; } = Brushes.White;
        public Brush Brush_NodeText_Structure { get; } = Brushes.Black;
        public Brush Brush_NodeText_Module { get; } = Brushes.Black;
        public Brush Brush_NodeText_Function { get; } = Brushes.Black;
        public Brush Brush_NodeText_Operator { get; } = Brushes.Black;
        public Brush Brush_TxtOperator { get; } = Brushes.White;
        public Brush Brush_TxtVariable { get; } = Brushes.White;
        public Brush Brush_ProgArea_Dark { get; } = NewBrush(0xFF2B2B2B);
        public Brush Brush_ProgWorkArea { get; } = NewBrush(0xFF3C3C3C);
        public Brush Brush_BrivetorWinTitle { get; } = NewBrush(0xFF1E1E1E);

        /// <summary>
        /// The fill of logic nodes and module nodes, taken from the main window's resources.
        /// </summary>
        public Brush NodeLogicFillBrush { get; set; } = Brushes.WhiteSmoke;
        public Brush NodeModuleFillBrush { get; set; } = Brushes.Lavender;

        public Brush NodeTitleFillBrush
        {
            // This is read on each access, so it follows any later assignment to
            // NodeLogicFillBrush.
            get { return NodeLogicFillBrush; }
        }

        private static BitmapImage LoadIcon(string name)
        {
            // The pack URI points into the application's own resources under Resources/. Each icon
            // below is loaded once when the instance is constructed.
            return new BitmapImage(new Uri("pack://application:,,,/Resources/" + name));
        }

        public BitmapImage IconTitleStructure { get; } = LoadIcon("IconTitleStructure.png");
        public BitmapImage IconTitleModule { get; } = LoadIcon("IconTitleModule.png");
        public BitmapImage IconTitleFunction { get; } = LoadIcon("IconTitleFunction.png");
        public BitmapImage IconTitleOperator { get; } = LoadIcon("IconTitleOperator.png");
        public ImageSource IconDebugPlay { get; } = LoadIcon("IconDebugPlay.png");
        public ImageSource IconDebugPause { get; } = LoadIcon("IconDebugPause.png");

        public FontFamily SysDefFont { get; } = new FontFamily("Segoe UI");
        public double SysFontSize_Node { get; } = 12;
        #endregion

        #region ### 專案 ###
        public static int SYS_PROJECT_TYPE_CAR = 1;
        public static int SYS_PROJECT_TYPE_FARM = 2;
        public static string KEY_SYSTEM_PROJECT_COURSE = "PROJECT_COURSE";

        private List<LogicBoxManager> mLBManagerList = new List<LogicBoxManager>();
        private Stack<ProjectNameObj> mProjectNameStack = new Stack<ProjectNameObj>();
        private Dictionary<string, string> mProjectSignature = new Dictionary<string, string>();
        private List<LBView_UserCoding> mLBUserCodeList = new List<LBView_UserCoding>();
        private int mAutoUserCodeID = 0;

        public string mUserCode_VariableSrc { get; set; }

        private CommonDataObj()
        {
            // Field initializers run before this body, so mVariableList already exists here even
            // though it is declared further down in the class.
            Reset();
        }

        /// <summary>
        /// Empties the project: no managers, no user code, and only the system variables.
        /// </summary>
        public void Reset()
        {
            mLBManagerList.Clear();
            mLBUserCodeList.Clear();
            mUserCode_VariableSrc = null;
            mVariableList.Clear();
            // The ID counter is reset before the course variable is created, so the system
            // variable takes its UID from the fresh count.
            VariableObj.VarID_Reset();
            VariableObj course = new VariableObj(KEY_SYSTEM_PROJECT_COURSE, DataTypeEnum.Integer, true);
            course.IsReadonly = true;
            course.Value = SYS_PROJECT_TYPE_CAR.ToString();
            // After Reset the list holds only this read-only integer, set to the car project type.
            // The combo-box fill never shows it.
            mVariableList.Add(course);
        }

        public int GetSystemProjectType()
        {
            // This relies on the course variable being in the list. Reset adds it, and
            // LoadSerialize swaps in the saved list instead. SYS_PROJECT_TYPE_CAR is the fallback
            // handed to GetIntValue.
            return GetVariable(KEY_SYSTEM_PROJECT_COURSE).GetIntValue(SYS_PROJECT_TYPE_CAR);
        }

        public void SetSystemProjectType(int type)
        {
            GetVariable(KEY_SYSTEM_PROJECT_COURSE).Value = type.ToString();
        }

        public int GetLogicBoxManagerCount()
        {
            return mLBManagerList.Count;
        }

        public LogicBoxManager GetLogicBoxManager(int ix)
        {
            // The list indexer throws ArgumentOutOfRangeException for an index outside 0 to
            // GetLogicBoxManagerCount() - 1.
            return mLBManagerList[ix];
        }

        public LogicBoxManager GetNewLogicBoxManager(string name, bool isModule)
        {
            LogicBoxManager lbMgr = new LogicBoxManager();
            lbMgr.DisplayName = name;
            lbMgr.IsModule = isModule;
            // Managers are appended, and this order is the order SaveSerialize writes them in and
            // GetTaskLinkers numbers their tasks in.
            mLBManagerList.Add(lbMgr);
            return lbMgr;
        }

        public bool IsModuleNameExist(string name)
        {
            foreach (LogicBoxManager lbMgr in mLBManagerList)
            {
                // Only modules are compared, and the comparison is exact and case-sensitive, so a
                // main program with the same name does not count.
                if (lbMgr.IsModule && name.Equals(lbMgr.DisplayName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Drops a custom module and every box in the other managers that places it.
        /// </summary>
        public void RemoveCustomModuleData(LogicBoxManager module)
        {
            // The module is taken out of the list first, so the loop below only visits the
            // managers that may still place it.
            mLBManagerList.Remove(module);
            foreach (LogicBoxManager lbMgr in mLBManagerList)
            {
                lbMgr.RemoveCustomModuleData(module);
            }
        }

        public int GetProjectNodeItemCount()
        {
            int count = 0;
            foreach (LogicBoxManager lbMgr in mLBManagerList)
            {
                // This is the sum of the box counts over every manager, main program and modules
                // alike.
                count += lbMgr.GetLogicBoxList().Count;
            }
            return count;
        }

        public bool SaveAllLogicBoxViewData()
        {
            foreach (LogicBoxManager lbMgr in mLBManagerList)
            {
                // This stops at the first manager that fails, so the managers after it are not
                // saved on that call.
                if (!lbMgr.SaveAllLogicBoxViewData())
                {
                    return false;
                }
            }
            return true;
        }

        public void CloseAllLogicBoxView()
        {
            foreach (LogicBoxManager lbMgr in mLBManagerList)
            {
                lbMgr.CloseAllLogicBoxView();
            }
        }

        /// <summary>
        /// Newtonsoft serializes these public fields. Variables holds the whole variable list,
        /// including the system course variable.
        /// </summary>
        private class ProjectExtraData
        {
            public List<VariableObj> Variables;
            public string UserCodeVariableSrc;
        }

        /// <summary>
        /// The .fco file: the number of managers, each manager as LogicBoxManager writes it, then
        /// the variables and the global user code as one length-prefixed JSON block.
        /// </summary>
        public void SaveSerialize(string file)
        {
            // FileMode.Create truncates an existing file, so a failed write can leave a partly
            // written file behind.
            using (BinaryWriter bw = new BinaryWriter(new FileStream(file, FileMode.Create)))
            {
                bw.Write(mLBManagerList.Count);
                foreach (LogicBoxManager lbMgr in mLBManagerList)
                {
                    lbMgr.SaveSerialize(bw);
                }
                ProjectExtraData extra = new ProjectExtraData { Variables = mVariableList, UserCodeVariableSrc = mUserCode_VariableSrc };
                byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(extra));
                // The prefix is the UTF-8 byte count, not the character count, because
                // LoadSerialize reads exactly that many bytes back before decoding.
                bw.Write(json.Length);
                bw.Write(json);
            }
        }

        public bool LoadSerialize(string file)
        {
            try
            {
                using (BinaryReader br = new BinaryReader(new FileStream(file, FileMode.Open, FileAccess.Read)))
                {
                    // The current project is cleared before anything is read. A file that fails
                    // partway therefore leaves an empty or partly loaded project, and the call
                    // returns false.
                    Reset();
                    int count = br.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        LogicBoxManager lbMgr = new LogicBoxManager();
                        // Each manager reads its own part of the stream. A false here ends the
                        // load at once, because the rest of the stream could not be located.
                        if (!lbMgr.LoadSerialize(br))
                        {
                            return false;
                        }
                        mLBManagerList.Add(lbMgr);
                    }
                    // The length is read first, then exactly that many bytes are decoded as UTF-8
                    // JSON. This mirrors the order SaveSerialize writes them in.
                    ProjectExtraData extra = JsonConvert.DeserializeObject<ProjectExtraData>(Encoding.UTF8.GetString(br.ReadBytes(br.ReadInt32())));
                    mVariableList.Clear();
                    // The saved list replaces everything Reset put in, including the course
                    // variable, which comes back from the file.
                    mVariableList.AddRange(extra.Variables);
                    mUserCode_VariableSrc = extra.UserCodeVariableSrc;
                    // Reset had restarted the ID counter, so it is moved past the UIDs just
                    // loaded.
                    FindAndSetMaximumVarID();
                }
                return true;
            }
            catch (Exception)
            {
                // Any read or JSON failure, such as a truncated file, ends up here as false.
                return false;
            }
        }

        /// <summary>
        /// The hash of the project as SaveSerialize writes it now.
        /// </summary>
        private string GetProjectSignature()
        {
            // GetTempFileName creates an empty file. The full project is then written to it, so
            // every signature costs a complete serialization.
            string temp = Path.GetTempFileName();
            try
            {
                SaveSerialize(temp);
                using (SHA256 sha = SHA256.Create())
                {
                    // The hash covers exactly the bytes a real save would write, so any change
                    // that reaches the file changes the signature.
                    return Convert.ToBase64String(sha.ComputeHash(File.ReadAllBytes(temp)));
                }
            }
            finally
            {
                // The temporary file is removed even when saving or hashing throws.
                File.Delete(temp);
            }
        }

        /// <summary>
        /// Remembers the project as it stands when it is saved to or opened from a file, so
        /// IsProjectModified can compare.
        /// </summary>
        public void AddProjectSignature(string file)
        {
            // Signatures are kept per file path, and a later call for the same path replaces the
            // stored one.
            mProjectSignature[file] = GetProjectSignature();
        }

        public bool IsProjectModified(string file)
        {
            string signature;
            // A path with no stored signature counts as modified. For example, a project never
            // saved or opened under that path always reports true.
            return !mProjectSignature.TryGetValue(file, out signature) || !signature.Equals(GetProjectSignature());
        }

        public int GetProjectCount()
        {
            return mProjectNameStack.Count;
        }

        public void PushProjectName(ProjectNameObj pnObj)
        {
            mProjectNameStack.Push(pnObj);
        }

        public ProjectNameObj PopProjectName()
        {
            // An empty stack gives null instead of throwing.
            return mProjectNameStack.Count > 0 ? mProjectNameStack.Pop() : null;
        }

        /// <summary>
        /// Makes the view of a logic box of a type; a type with no view class gives null.
        /// </summary>
        public LBViewBase CreateLogicBoxByType(LogicBoxType type)
        {
            switch (type)
            {
                case LogicBoxType.L_PROGRAM_START: return new LBView_Start();
                case LogicBoxType.L_CONDITION: return new LBView_Condition();
                case LogicBoxType.L_LOOP: return new LBView_Loop();
                case LogicBoxType.L_SWITCH: return new LBView_Switch();
                case LogicBoxType.L_ARITHMETIC: return new LBView_Arithmetic();
                case LogicBoxType.L_EQUATION: return new LBView_Equation();
                case LogicBoxType.M_DELAY: return new LBView_Delay();
                case LogicBoxType.M_CONSOLE: return new LBView_Console();
                // The DC motor type is shown with the V2 view class.
                case LogicBoxType.M_DC_MOTOR: return new LBView_DCMotor_V2();
                case LogicBoxType.M_DIGITAL_WRITE: return new LBView_DigitalWrite();
                case LogicBoxType.M_LED: return new LBView_LED();
                case LogicBoxType.M_BUZZER: return new LBView_Buzzer();
                case LogicBoxType.M_FAN: return new LBView_Fan();
                case LogicBoxType.M_HEADLIGHT: return new LBView_Headlight();
                case LogicBoxType.M_ROBOTIC_ARM: return new LBView_RoboticArm();
                case LogicBoxType.M_TONE: return new LBView_Tone();
                case LogicBoxType.M_WATER_PUMP: return new LBView_WaterPump();
                case LogicBoxType.M_COLOR_LED: return new LBView_WS2812_LED();
                case LogicBoxType.M_USER_CODE: return new LBView_UserCoding();
                case LogicBoxType.M_MULTI_PROC: return new LBView_MultiProc();
                case LogicBoxType.M_CUSTOM_MODULE: return new LBView_CustomModule();
                case LogicBoxType.L_LOOP_BREAK: return new LBView_LoopBreak();
                case LogicBoxType.M_DISTANCE_SENSOR: return new LBView_DistanceSensor();
                case LogicBoxType.M_IR_DISTANCE: return new LBView_IR_Distance();
                case LogicBoxType.M_BLUETOOTH: return new LBView_Bluetooth();
                case LogicBoxType.M_WIRELESS_JOYSTICK: return new LBView_WirelessJoystick();
                case LogicBoxType.M_DIGITAL_READ: return new LBView_DigitalRead();
                case LogicBoxType.M_TEMP_HUM_DHT11: return new LBView_DHT11();
                case LogicBoxType.M_SOIL_MOISTURE: return new LBView_SoilMoisture();
                case LogicBoxType.M_RAINDROP: return new LBView_Raindrop();
                case LogicBoxType.M_BRIGHTNESS: return new LBView_Brightness();
                case LogicBoxType.M_MAIN_BOARD_STATE: return new LBView_MainBoardState();
                case LogicBoxType.M_FAN_STATE: return new LBView_FanState();
                case LogicBoxType.M_WATER_PUMP_STATE: return new LBView_WaterPumpState();
                case LogicBoxType.M_PLANT_LIGHT: return new LBView_PlantLight();
                case LogicBoxType.M_PLANT_LIGHT_STATE: return new LBView_PlantLightState();
                // A type not listed here gives null, so callers must check the result.
                default: return null;
            }
        }
        #endregion

        #region ### 使用者程式碼 ###
        public string GetAutoUserCodeName()
        {
            string name;
            do
            {
                // The counter only goes up and skips any name already held by a listed user-code
                // box. For example, counter 6 gives "UserCode_007", and a value of 1000 gives
                // "UserCode_1000". Reset does not clear it, so numbering keeps rising across
                // projects in one run.
                name = string.Format("UserCode_{0:000}", ++mAutoUserCodeID);
            } while (mLBUserCodeList.Exists(lb => lb.UserCodeName == name));
            return name;
        }

        public void AddLBUserCode(LBView_UserCoding lbView)
        {
            // Null and a box already in the list, as List.Contains sees it, are both ignored, so
            // adding twice keeps a single entry.
            if (lbView != null && !mLBUserCodeList.Contains(lbView))
            {
                mLBUserCodeList.Add(lbView);
            }
        }

        public void RemoveLBUserCode(LBView_UserCoding lbView)
        {
            mLBUserCodeList.Remove(lbView);
        }
        #endregion

        #region ### 變數 ###
        private List<VariableObj> mVariableList = new List<VariableObj>();

        public VariableObj GetVariable(string name)
        {
            // The first variable with this exact name, or null when there is none.
            return mVariableList.Find(v => v.Name == name);
        }

        public VariableObj GetVariableByIx(int ix)
        {
            // An index outside the list gives null rather than an exception.
            return ix >= 0 && ix < mVariableList.Count ? mVariableList[ix] : null;
        }

        public int GetVariableIx(VariableObj varObj)
        {
            // Matching is by UID, not by reference, and a variable not in the list gives -1.
            return mVariableList.FindIndex(v => v.IsUID_Match(varObj));
        }

        public int GetTotalVariableCount()
        {
            return mVariableList.Count;
        }

        /// <summary>
        /// The board keeps the variables by index: the hash tells it whether its table matches.
        /// </summary>
        public byte[] GetVariableHash()
        {
            StringBuilder sb = new StringBuilder();
            foreach (VariableObj v in mVariableList)
            {
                // Each variable adds "code-name:type-number;" in list order. Reordering, renaming
                // or retyping any variable therefore changes the 16-byte MD5.
                sb.Append(v.GetCodeVariable()).Append(':').Append((int)v.Type).Append(';');
            }
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(Encoding.ASCII.GetBytes(sb.ToString()));
            }
        }

        public void GetVariableObj(List<VariableObj> into)
        {
            // The variables are appended to the caller's list, which is not cleared first.
            into.AddRange(mVariableList);
        }

        public VariableObj createNewVarObj()
        {
            VariableObj varObj = new VariableObj();
            // The default name comes from the new UID: UID 5 becomes "VAR_005".
            varObj.Name = string.Format("VAR_{0:000}", varObj.UID);
            mVariableList.Add(varObj);
            return varObj;
        }

        public void RemoveVariable(VariableObj varObj)
        {
            // Every entry with the same UID is removed, and a variable not in the list is ignored.
            mVariableList.RemoveAll(v => v.IsUID_Match(varObj));
        }

        public bool IsVariableNameExist(string name, VariableObj self)
        {
            // The variable being edited is skipped by UID, so keeping its own name is not counted
            // as a clash.
            return mVariableList.Exists(v => v.Name == name && !v.IsUID_Match(self));
        }

        public void FindAndSetMaximumVarID()
        {
            // With no variables the counter is set to 0. Otherwise it is set to the largest UID in
            // the list.
            uint max = 0;
            foreach (VariableObj v in mVariableList)
            {
                max = Math.Max(max, v.UID);
            }
            VariableObj.SetVarID(max);
        }

        public void UpdateAllVariable()
        {
            foreach (LogicBoxManager lbMgr in mLBManagerList)
            {
                // Each manager is asked in turn to bring its boxes up to date with the current
                // variable list.
                lbMgr.UpdateAllVariable();
            }
        }

        public VariableObj CreateConstVariable_Int(string name, int value)
        {
            // The constant is not added to the project list, so it exists only where the caller
            // keeps it.
            VariableObj varObj = new VariableObj(name, DataTypeEnum.Integer, false);
            varObj.Value = value.ToString();
            varObj.IsConst = true;
            return varObj;
        }

        public void FillVariableNameInComboBox(ComboBox box)
        {
            FillVariableNameInComboBoxWithType(box, DataTypeEnum.All);
        }

        public void FillVariableNameInComboBoxWithType(ComboBox box, DataTypeEnum type)
        {
            // The one-argument form lists every type, and both these forms include read-only
            // variables.
            FillVariableNameInComboBoxWithType(box, type, VariableRWType.ReadAndWrite);
        }

        /// <summary>
        /// Lists the variables of a type (All: every type) in the box, keeping its selection; a box
        /// that writes a variable does not list the read-only ones.
        /// </summary>
        public void FillVariableNameInComboBoxWithType(ComboBox box, DataTypeEnum type, VariableRWType rwType)
        {
            // The selection and text are captured before Items.Clear drops them, so they can be
            // restored after the refill.
            VariableObj selected = box.SelectedItem as VariableObj;
            string text = box.Text;
            box.Items.Clear();
            foreach (VariableObj v in mVariableList)
            {
                // The course variable is never listed, and Write boxes drop read-only variables.
                // For example, with type Integer and rwType Write, only integer variables that are
                // not read-only appear.
                if ((type == DataTypeEnum.All || v.Type == type) && !(rwType == VariableRWType.Write && v.IsReadonly)
                    && !KEY_SYSTEM_PROJECT_COURSE.Equals(v.Name))
                {
                    box.Items.Add(v);
                }
            }
            // A listed variable is reselected by UID through CommonSetVarComboBox. A constant, or
            // no selection, falls back to restoring the typed text in an editable box.
            if (selected != null && !selected.IsConst)
            {
                CommonSetVarComboBox(selected, box);
            }
            else if (box.IsEditable)
            {
                box.Text = text;
            }
        }

        /// <summary>
        /// Shows a variable in the box: the listed variable with its UID, or a constant's value.
        /// </summary>
        public static void CommonSetVarComboBox(VariableObj varObj, ComboBox box)
        {
            if (varObj == null)
            {
                return;
            }
            foreach (object item in box.Items)
            {
                VariableObj v = item as VariableObj;
                // A variable matches on UID. A constant also matches another listed constant with
                // the same Value text.
                if (v != null && (v.IsUID_Match(varObj) || (varObj.IsConst && v.IsConst && v.Value == varObj.Value)))
                {
                    box.SelectedItem = item;
                    return;
                }
            }
            // A constant that is not in the list is shown as editable text. A variable that is not
            // in the list leaves the box unchanged.
            if (varObj.IsConst && box.IsEditable)
            {
                box.Text = varObj.Value;
            }
        }

        /// <summary>
        /// Reads the box: a listed variable, or a constant typed in (an integer for an Integer
        /// box). A box with nothing valid is marked as an error and false returned.
        /// </summary>
        public bool GetVariableObjFromComboBox(ComboBox box, DataTypeEnum type, ref VariableObj varObj)
        {
            VariableObj selected = box.SelectedItem as VariableObj;
            VariableObj result = null;
            // A selected non-constant counts only while the box text still equals its ToString,
            // because typing over a selection leaves SelectedItem in place.
            if (selected != null && (selected.IsConst || box.Text == selected.ToString()))
            {
                result = selected;
            }
            else if (!StringUtil.IsStrNull(box.Text))
            {
                int num;
                // The text counts as a number only if it parses as an int and passes
                // IsIntegerValidate.
                bool isNumber = int.TryParse(box.Text.Trim(), out num) && VariableObj.IsIntegerValidate(num);
                if (isNumber || type != DataTypeEnum.Integer)
                {
                    // For example, "42" in an Integer box gives an Integer constant, "42" in a
                    // String box gives a String constant, "abc" in a String or All box gives a
                    // String constant, and "abc" in an Integer box gives no result.
                    DataTypeEnum constType = isNumber && type != DataTypeEnum.String ? DataTypeEnum.Integer : DataTypeEnum.String;
                    // a constant whose text has not changed keeps its object, and so its ID
                    if (varObj != null && varObj.IsConst && varObj.Type == constType && varObj.Value == box.Text.Trim())
                    {
                        result = varObj;
                    }
                    else
                    {
                        result = new VariableObj(box.Text.Trim(), constType, false);
                        // The constant's Name and Value are both the trimmed text.
                        result.Value = result.Name;
                        result.IsConst = true;
                    }
                }
            }

            if (result == null)
            {
                // The ref argument is only assigned on success, so a failed read leaves the
                // caller's variable untouched.
                ShowControlError(box);
                return false;
            }
            ShowControlOK(box);
            varObj = result;
            return true;
        }
        #endregion

        #region ### 任務與編譯 ###
        /// <summary>
        /// The display name of a task index: "Task n", or "Other" when there is none.
        /// </summary>
        public string GetBrivetorTaskName(int taskIx)
        {
            // Index 0 or below gives the fixed word "Other". For example, index 3 gives the
            // localized word for task, then " 3".
            return taskIx > 0 ? Lang.R.getStr("LB_Task") + " " + taskIx : "Other";
        }

        /// <summary>
        /// One linker per task of every manager, built afresh: the tasks of the main program
        /// first, then those of the custom modules (each module's TaskID is its first task).
        /// Module IDs are numbered anew from 1.
        /// </summary>
        public List<LogicBoxLinker> GetTaskLinkers()
        {
            List<LogicBoxLinker> linkers = new List<LogicBoxLinker>();
            int taskID = 1;
            // The counter is cleared and every manager's linkers are reset, so each call renumbers
            // everything from scratch.
            LogicBoxLinker.GlobalModuleID = 0;
            foreach (LogicBoxManager lbMgr in mLBManagerList)
            {
                lbMgr.ResetLogicBoxLinker();
            }
            // Two passes over the same list: the main programs with false, then the modules with
            // true. Every main-program task is numbered before any module task.
            foreach (bool isModule in new[] { false, true })
            {
                foreach (LogicBoxManager lbMgr in mLBManagerList)
                {
                    if (lbMgr.IsModule == isModule)
                    {
                        // TaskID takes the running number before the manager adds its tasks.
                        // taskID is then passed by reference, so the next manager carries on from
                        // the value this call leaves.
                        lbMgr.TaskID = taskID;
                        lbMgr.GetTaskLinkers(linkers, ref taskID);
                    }
                }
            }
            return linkers;
        }

        /// <summary>
        /// The timer list of a box: 0 for 10 ms ticks (any unit but seconds and minutes), 1 for
        /// seconds, 2 for minutes.
        /// </summary>
        private static int GetTimerList(LBViewBase lbView)
        {
            // For example, a box timed in seconds uses list 1, one in minutes uses list 2, and any
            // other unit uses list 0.
            return lbView.TimerUnit == TimerDelayUnit.SECOND ? 1 : lbView.TimerUnit == TimerDelayUnit.MINUTE ? 2 : 0;
        }

        private static string GetModuleRef(LogicBoxLinker linker)
        {
            // A missing linker, box or view is written as "0" in the generated C. Otherwise the
            // box's ModuleID is written as text.
            return linker == null || linker.LogicBox == null || linker.LogicBox.LogicBoxView == null
                ? "0" : linker.LogicBox.LogicBoxView.ModuleID.ToString();
        }

        /// <summary>
        /// Writes the program's source to GetBuildFileName(): the global user code, the variables,
        /// the user-code functions, the module and task tables, and ZenveVo_Init(), which calls
        /// each box's init, sets its run function and links it to the boxes after it. The board's
        /// firmware library defines the FM_* functions. Returns false, writing nothing, when a box
        /// fails its validation.
        /// </summary>
        public bool BuildZenveVo()
        {
            // Task and module numbers are assigned here. The steps below rely on ModuleID starting
            // at 1 and on each task's own TaskID.
            List<LogicBoxLinker> taskLinkers = GetTaskLinkers();
            List<List<LogicBoxData>> taskBoxes = new List<List<LogicBoxData>>();
            foreach (LogicBoxLinker task in taskLinkers)
            {
                List<LogicBoxData> boxes = new List<LogicBoxData>();
                // This gathers every box reachable from the task. The empty list is the set of
                // linkers already visited during the walk.
                task.CollectChildLinkerAndBox(task.TaskID, new List<LogicBoxLinker>(), boxes);
                // The timer counters restart for each task. For example, three 10 ms boxes and one
                // seconds box in a task get TimerIx 0, 1, 2 and 0.
                int[] timerCount = new int[3];
                foreach (LogicBoxData box in boxes)
                {
                    LBViewBase lbView = box.LogicBoxView;
                    if (lbView == null || !lbView.CheckValidation())
                    {
                        // All tasks are validated before any source is written, so a failing box
                        // leaves the build file as it was. Numbering and timer indices set up to
                        // that point stay changed.
                        return false;
                    }
                    if (lbView.IsUsingTimer)
                    {
                        lbView.TimerIx = timerCount[GetTimerList(lbView)]++;
                    }
                }
                taskBoxes.Add(boxes);
            }

            StringBuilder src = new StringBuilder();
            src.AppendLine("/* Generated by ArduinoVP */");
            src.AppendLine("#include \"ZenveVo.h\"");
            // The global user code goes first, right after the header, so the declarations that
            // follow can use it. A null value writes an empty line.
            src.AppendLine(mUserCode_VariableSrc ?? "");
            StringBuilder init = new StringBuilder();
            foreach (VariableObj v in mVariableList)
            {
                src.AppendLine(v.GetCodeDeclaration());
                // Each variable is declared at file scope, and its initial value is collected into
                // the body of ZenveVo_Init.
                init.AppendLine("  " + v.GetCodeInitial());
            }
            foreach (LBView_UserCoding userCode in mLBUserCodeList)
            {
                // Each user-code box becomes a void function named func_ plus its user-code name.
                // The doubled braces in the format string are literal braces.
                src.AppendLine(string.Format("void func_{0}(void)\n{{\n{1}\n}}", userCode.UserCodeName, userCode.UserCodeSource));
            }
            // Math.Max keeps every array at size 1 or more, even when there are no modules, tasks
            // or timers.
            src.AppendLine(string.Format("struct ZENVEVO_MODULE_CONTENT gFCModule[{0}];", Math.Max(1, LogicBoxLinker.GlobalModuleID)));
            src.AppendLine(string.Format("struct ZENVEVO_TASK_CONTENT gFCTask[{0}];", Math.Max(1, taskLinkers.Count)));
            string[] units = { "10ms", "1s", "1min" };
            for (int t = 0; t < taskLinkers.Count; t++)
            {
                // Tasks are indexed from 0 in gFCTask, while the timer array names below number
                // them from 1.
                init.AppendLine(string.Format("  /* {0} */", GetBrivetorTaskName(taskLinkers[t].TaskID)));
                for (int u = 0; u < units.Length; u++)
                {
                    // This counts the same boxes the validation pass numbered, so each array is as
                    // long as the highest TimerIx of its list plus one.
                    int count = taskBoxes[t].FindAll(b => b.LogicBoxView.IsUsingTimer && GetTimerList(b.LogicBoxView) == u).Count;
                    src.AppendLine(string.Format("struct ZENVEVO_TIMER gFCTimer{0}_{1}[{2}];", t + 1, units[u], Math.Max(1, count)));
                    init.AppendLine(string.Format("  gFCTask[{0}].pTimerList_{1} = gFCTimer{2}_{1};", t, units[u], t + 1));
                }
                foreach (LogicBoxData box in taskBoxes[t])
                {
                    LBViewBase lbView = box.LogicBoxView;
                    // ModuleID starts at 1, so a module's slot in gFCModule is its ID minus 1.
                    int ix = lbView.ModuleID - 1;
                    init.AppendLine("  {");
                    init.AppendLine(lbView.GetZenveVo_Init());
                    init.AppendLine("  }");
                    init.AppendLine(string.Format("  gFCModule[{0}].pProcess = {1};", ix, lbView.GetZenveVo_ProcessName()));
                    init.AppendLine(string.Format("  SetModulePointer({0}, &(gFCModule[{1}].pNext));", GetModuleRef(box.Linker.DoNext), ix));
                    // Switch boxes get no pTrue link. Every other box is linked to its next, true
                    // and false successors, with "0" where a successor is missing.
                    if (box.LogicType != LogicBoxType.L_SWITCH)
                    {
                        init.AppendLine(string.Format("  SetModulePointer({0}, &(gFCModule[{1}].pTrue));", GetModuleRef(box.Linker.DoTrue), ix));
                    }
                    init.AppendLine(string.Format("  SetModulePointer({0}, &(gFCModule[{1}].pFalse));", GetModuleRef(box.Linker.DoFalse), ix));
                }
                // The task is started at its own linker's module, or at 0 when the task has none.
                init.AppendLine(string.Format("  FM_TaskInit(&gFCTask[{0}], {1});", t, GetModuleRef(taskLinkers[t])));
            }
            src.AppendLine("void ZenveVo_Init(void)");
            src.AppendLine("{");
            // The init body is collected separately and appended after every declaration, so
            // ZenveVo_Init can refer to all the arrays, variables and functions above it.
            src.Append(init);
            src.AppendLine("}");

            // WriteAllText replaces any earlier build file with the new source.
            File.WriteAllText(GetBuildFileName(), src.ToString());
            return true;
        }
        #endregion
    }
}
