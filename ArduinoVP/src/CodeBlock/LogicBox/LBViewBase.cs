/*
 * Abstract WPF control that every logic-box node view builds on: it binds one LogicBoxData record
 * (the model) to one NodeViewModel (what the canvas draws) and keeps the two in step.
 * LinkNodeViewModel runs the subclass's InitNodeView, and LinkLogicBox hooks the record's
 * connector add/remove events and calls InitData, which does nothing until both objects are
 * linked. Name, position and tag flow to the view model through InitData and back to the record
 * through SaveData. Extra settings are stored as JSON strings per key on the record. The rest are
 * helpers: title-bar styling, debug commands sent through the shared Arduino link, and colored
 * C-like source lines written into a FlowDocument Paragraph for the code preview.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using ArduinoVP.CodeBlock.Model;
using ArduinoVP.Utils;
using ArduinoVP.Lang;
using CommUtil;
using ArduinoVP.CodeBlock.Extension;
using ArduinoVP.CodeBlock.View;
using ArduinoVP.Events;
using Newtonsoft.Json;
using ArduinoVP.CodeBlock.DataType;

namespace ArduinoVP.CodeBlock.LogicBox
{
    public abstract class LBViewBase : UserControl, ICheckValidation, IUpdateVariable
    {
        #region ### DependencyProperty ###
        /// <summary>
        /// Registered with a change callback that has an empty body, so setting the parent view
        /// only stores it and triggers nothing here.
        /// </summary>
        internal static readonly DependencyProperty ParentCodeBlockViewProperty = DependencyProperty.Register("ParentCodeBlockView", typeof(CodeBlockView), typeof(LBViewBase)
            , new FrameworkPropertyMetadata(new PropertyChangedCallback(ParentCodeBlockView_PropertyChanged)));
        #endregion

        #region ### 欄位變數 ###
        /// <summary>
        /// Filled through LinkNodeViewModel. Almost every method returns early or does nothing
        /// while this is null, so the view model must be linked before data can reach the screen.
        /// </summary>
        protected NodeViewModel mViewModel = null; //記錄與畫面連結的ViewModel物件
        /// <summary>
        /// Filled through LinkLogicBox, whose setter also wires this record's connector events and
        /// points its LogicBoxView back at this control.
        /// </summary>
        protected LogicBoxData mLogicBox = null; //記錄與畫面連結的 LogicBoxData 物件
        /// <summary>
        /// Subclasses set this. SaveData copies it onto the record, so the record's type always
        /// ends up matching its view.
        /// </summary>
        protected LogicBoxType LogicType; //記錄這一個視覺區塊的型態
        /// <summary>
        /// Read by LinkLogicBox when it attaches a record, so SetLogicBoxManager has to be called
        /// first for the record to receive the manager.
        /// </summary>
        protected LogicBoxManager mLBManager = null;
        /// <summary>
        /// Created in the constructor and wired to this control's handlers there. If a new one is
        /// assigned through TitleControl, that one is not wired to these handlers.
        /// </summary>
        protected TitleControlBase titleControl = null; //記錄本區塊的 Title 視覺元件
        #endregion

        #region ### 共用變數 ###
        /// <summary>
        /// Shared application-wide object that supplies fonts, brushes, icons, variable lookup and
        /// the Arduino connection.
        /// </summary>
        protected CommonDataObj gDataObj = CommonDataObj.GetInstance();
        /// <summary>
        /// Copied from CommonDataObj once, when the type is first used.
        /// </summary>
        public static Brush BRUSH_ERROR = CommonDataObj.BRUSH_ERROR;
        public static Brush BRUSH_NORMAL = CommonDataObj.BRUSH_NORMAL;
        #endregion

        #region ### 事件定義 ###
        /// <summary>
        /// Raised with this control as the sender when the title bar's clone button fires.
        /// Listeners decide how to copy the node.
        /// </summary>
        public event EventHandler CloneEvent;
        #endregion

        #region ### 實作共同欄位 ###
        /// <summary>
        /// These timer settings start out as -1, NONE and false and are only stored here; nothing
        /// in this class reads them.
        /// </summary>
        public int TimerIx { get; set; } = -1;
        public TimerDelayUnit TimerUnit { get; set; } = TimerDelayUnit.NONE;
        public bool IsUsingTimer { get; set; } = false;
        #endregion

        /// <summary>
        /// Call this before LinkLogicBox, because the setter hands mLBManager to the record at that
        /// moment.
        /// </summary>
        public void SetLogicBoxManager(LogicBoxManager lbMgr)
        {
            mLBManager = lbMgr;
        }

        public LogicBoxType getLogicBoxType()
        {
            return LogicType;
        }

        /// <summary>
        /// Typed wrapper over the dependency property, so binding and styling can set it as well as
        /// code.
        /// </summary>
        internal CodeBlockView ParentCodeBlockView
        {
            get { return (CodeBlockView)GetValue(ParentCodeBlockViewProperty); }
            set { SetValue(ParentCodeBlockViewProperty, value); }
        }

        #region ### 實作共同屬性 ###
        public int LogicTypeIx { get; set; }
        /// <summary>
        /// ModuleID and TaskID start at -1 and are not read anywhere in this class.
        /// </summary>
        public int ModuleID { get; set; } = -1;
        public int TaskID { get; set; } = -1;
        public string ZenveVo_Tag { get; set; }

        public abstract string GetZenveVo_ProcessName();

        public abstract string GetZenveVo_Init();

        public abstract Paragraph GetZenveVo_Source();

        public abstract Paragraph GetZenveVo_PythonSource();
        #endregion

        //定義共同的 Brush
        protected SolidColorBrush SOURCE_BRUSH_VAIRABLE_NAME = Brushes.Green;
        protected SolidColorBrush SOURCE_BRUSH_VALUE = Brushes.Red;
        protected SolidColorBrush SOURCE_BRUSH_CODE         = Brushes.Black;
        protected SolidColorBrush SOURCE_BRUSH_COMMENT      = Brushes.Purple;
        protected SolidColorBrush SOURCE_BRUSH_PRESERVED_WORD   = Brushes.Blue;

        /// <summary>
        /// Subscribes to the title bar's play, clone and tag events, then applies the system node
        /// font to this control and passes that same family and size on to the title bar, so both
        /// use one font.
        /// </summary>
        public LBViewBase()
        {
            titleControl = new TitleControlBase();
            titleControl.PlayEvent += TitleControl_PlayEvent;
            titleControl.CloneEvent += TitleControl_CloneEvent;
            titleControl.SetTagEvent += TitleControl_SetTagEvent;

            this.FontFamily = gDataObj.SysDefFont;
            this.FontSize = gDataObj.SysFontSize_Node;

            titleControl.setFont(this.FontFamily);
            titleControl.setFontSize(this.FontSize);
        }

        /// <summary>
        /// No-op hook that subclasses can override to release resources when the node view is
        /// closed.
        /// </summary>
        public virtual void CloseView()
        {

        }

        /// <summary>
        /// Passes the title bar's clone request on to this control's own listeners, with this
        /// control as the sender.
        /// </summary>
        private void TitleControl_CloneEvent(object sender, EventArgs e)
        {
            if (CloneEvent != null)
                CloneEvent(this, null);
        }

        /// <summary>
        /// Tells the manager about the key change while mLogicBox.Tag still holds the old key, and
        /// only then overwrites the tag. Swapping these two steps would hand UpdateTagKey the new
        /// key twice. Does nothing until both a record and a manager are attached.
        /// </summary>
        private void TitleControl_SetTagEvent(object sender, StringEventArgs e)
        {
            if (mLogicBox != null && mLBManager != null)
            {
                mLBManager.UpdateTagKey(mLogicBox.Tag, e.Message);
                mLogicBox.Tag = e.Message;
            }
        }

        /// <summary>
        /// Sends the subclass's debug command only when one exists and the Arduino link is set.
        /// With the default GetDebugPlayCmd, which returns null, the play button sends nothing. The
        /// timestamped banner goes to the console before the packet.
        /// </summary>
        private void TitleControl_PlayEvent(object sender, EventArgs e)
        {
            byte[] cmd = GetDebugPlayCmd();

            if (cmd != null && gDataObj.ArduinoCommMgr != null)
            {
                gDataObj.ArduinoCommMgr.SendMsgToConsole("\r\n>>> Debug Play Start. <<< " + StringUtil.GetDatetimeStringEndSecond(DateTime.Now) + "\r\n");
                gDataObj.ArduinoCommMgr.SendPacket(cmd);
            }
        }

        /// <summary>
        /// Subclasses override this to build the packet for the play button. Returning null means
        /// no packet is sent.
        /// </summary>
        public virtual byte[] GetDebugPlayCmd()
        {
            return null;
        }

        #region ### Title 控制項相關 ###
        /// <summary>
        /// Hidden keeps the button's space in the title layout, unlike Collapsed, so the title bar
        /// does not move around.
        /// </summary>
        protected void ShowPlayBtn(bool isShow)
        {
            if (isShow)
                titleControl.mBtnPlay.Visibility = Visibility.Visible;
            else
                titleControl.mBtnPlay.Visibility = Visibility.Hidden;
        }

        protected void ShowCloneBtn(bool isShow)
        {
            if (isShow)
                titleControl.mBtnClone.Visibility = Visibility.Visible;
            else
                titleControl.mBtnClone.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Sets the title text from mViewModel.Name, so callers must set the name first, as the
        /// InitNodeViewStyle methods do. The flag goes straight to ShowVar.
        /// </summary>
        protected void UpdateTitleInfo(bool isShowVar)
        {
            titleControl.ShowVar(isShowVar);
            if (mViewModel != null)
                titleControl.setTitle(mViewModel.Name);
        }

        public TitleControlBase TitleControl
        {
            set
            {
                titleControl = value;
            }
            get
            {
                return titleControl;
            }
        }
        #endregion

        #region ### 實作連結資料物件（LinkLogicBox） ###
        /// <summary>
        /// The setter first detaches any current record: it unhooks both connector events and
        /// clears the record's back-reference, so an old record no longer drives this view. A
        /// non-null value is then wired the same way in reverse, and InitData refreshes the screen.
        /// Assigning null leaves the view with no record.
        /// </summary>
        public LogicBoxData LinkLogicBox
        {
            get { return mLogicBox; }
            set
            {
                if (mLogicBox != null)
                {
                    mLogicBox.AddConnectorEvent -= MLogicBox_AddConnectorEvent;
                    mLogicBox.RemoveConnectorEvent -= MLogicBox_RemoveConnectorEvent;
                    mLogicBox.LogicBoxView = null;
                    mLogicBox = null;
                }

                if (value != null)
                {
                    mLogicBox = value;
                    mLogicBox.LBManager = mLBManager;
                    mLogicBox.AddConnectorEvent += MLogicBox_AddConnectorEvent;
                    mLogicBox.RemoveConnectorEvent += MLogicBox_RemoveConnectorEvent;
                    mLogicBox.LogicBoxView = this;

                    InitData();                //設定好資料以後，更新預設畫面
                }
            }
        }

        /// <summary>
        /// Rebuilds both view-model connector lists from the record's Inputs and Outputs, in the
        /// same order. It clears first, so running it twice gives no duplicates. Comment boxes are
        /// skipped and keep whatever connectors they have.
        /// </summary>
        private void RestoreLogicBoxConnectors()
        {
            if (mViewModel == null || mLogicBox == null || mLogicBox.LogicType == LogicBoxType.COMMENT)
                return;

            mViewModel.InputConnectors.Clear();
            mViewModel.OutputConnectors.Clear();
            foreach (ConnectorDataObj connObj in mLogicBox.Inputs)
            {
                mViewModel.InputConnectors.Add(connObj.getConnectorViewModel());
            }
            foreach (ConnectorDataObj connObj in mLogicBox.Outputs)
            {
                mViewModel.OutputConnectors.Add(connObj.getConnectorViewModel());
            }
        }

        /// <summary>
        /// Both lookups search only the view-model list for that direction, so an input and an
        /// output with the same UUID never clash.
        /// </summary>
        protected ConnectorViewModel FindOutputConnector(String uuid)
        {
            if (mViewModel == null)
                return null;
            else
                return FindCommonConnector(uuid, mViewModel.OutputConnectors);
        }
        protected ConnectorViewModel FindInputConnector(String uuid)
        {
            if (mViewModel == null)
                return null;
            else
                return FindCommonConnector(uuid, mViewModel.InputConnectors);
        }

        /// <summary>
        /// Linear search that returns the first connector whose UUID equals uuid. It returns null
        /// when there is no view model, no list, no match, or when IsStrNull rejects the id.
        /// </summary>
        protected ConnectorViewModel FindCommonConnector(String uuid, ImpObservableCollection<ConnectorViewModel> connectorList)
        {
            ConnectorViewModel rtnValue = null;

            if (mViewModel == null || connectorList == null || uuid.IsStrNull())
                return rtnValue;

            foreach (ConnectorViewModel connObj in connectorList)
            {
                if (uuid.Equals(connObj.UUID))
                {
                    rtnValue = connObj;
                    break;
                }
            }
            return rtnValue;
        }

        /// <summary>
        /// Handles a connector removed from the record. It removes the connector with the same UUID
        /// from the matching view-model list and asks the manager to drop every connection attached
        /// to it, so no wires are left hanging. A UUID that is not shown is ignored.
        /// </summary>
        protected virtual void MLogicBox_RemoveConnectorEvent(object sender, ConnectorEventArgs e)
        {
            if (mViewModel == null)
                return;


            ConnectorViewModel findObj = null;

            if (e.Direction == ConnectorDirection.INPUT)
            {
                findObj = FindInputConnector(e.Connector.UUID);
                if (findObj != null)
                {
                    mViewModel.InputConnectors.Remove(findObj);
                    if (mLBManager != null)
                        mLBManager.RemoveConnectionAttached(findObj);
                }
            }
            else
            {
                findObj = FindOutputConnector(e.Connector.UUID);
                if (findObj != null)
                {
                    mViewModel.OutputConnectors.Remove(findObj);
                    if (mLBManager != null)
                        mLBManager.RemoveConnectionAttached(findObj);
                }
            }
        }

        /// <summary>
        /// Handles a connector added to the record. An id already shown is skipped, so repeated
        /// events never duplicate a connector. A negative InsertIndex appends. An index at or past
        /// the end also appends: with 2 connectors, index 5 ends up at position 2, while index 1
        /// inserts between the existing two.
        /// </summary>
        protected virtual void MLogicBox_AddConnectorEvent(object sender, ConnectorEventArgs e)
        {            
            if (mViewModel == null)
                return;

            if (e.Direction == ConnectorDirection.INPUT)
            {
                if (FindInputConnector(e.Connector.UUID) == null)
                {
                    if (e.InsertIndex < 0)
                    {
                        mViewModel.InputConnectors.Add(e.Connector.getConnectorViewModel());
                    }
                    else
                    {
                        int count = mViewModel.InputConnectors.Count;
                        if (e.InsertIndex >= count)
                            mViewModel.InputConnectors.Add(e.Connector.getConnectorViewModel());
                        else
                            mViewModel.InputConnectors.Insert(e.InsertIndex, e.Connector.getConnectorViewModel());
                    }
                }
            }
            else
            {
                if (FindOutputConnector(e.Connector.UUID) == null)
                {
                    if (e.InsertIndex < 0)
                    {
                        mViewModel.OutputConnectors.Add(e.Connector.getConnectorViewModel());
                    }
                    else
                    {
                        int count = mViewModel.OutputConnectors.Count;
                        if (e.InsertIndex >= count)
                            mViewModel.OutputConnectors.Add(e.Connector.getConnectorViewModel());
                        else
                            mViewModel.OutputConnectors.Insert(e.InsertIndex, e.Connector.getConnectorViewModel());
                    }
                }
            }
        }
        #endregion

        #region ### 實作連結視覺化物件（LinkNodeViewModel） ###
        /// <summary>
        /// The setter runs the subclass's InitNodeView whenever a non-null view model is assigned.
        /// Assigning null just clears the reference, without any cleanup.
        /// </summary>
        public NodeViewModel LinkNodeViewModel
        {
            get { return mViewModel; }
            set
            {
                mViewModel = value;
                if (value != null)
                {
                    //如果有設定連結 viewmodel 則初始化 viewmodel 的內容
                    InitNodeView();
                }
            }
        }

        /// <summary>
        /// Returns null while no record is attached; otherwise the record's UUID identifies the
        /// node.
        /// </summary>
        public string UUID
        {
            get
            {
                if (mLogicBox == null)
                    return null;
                else
                    return mLogicBox.UUID;
            }
        }

        /// <summary>
        /// This and the Add/Remove connector methods below act on the record, not the view model,
        /// and return false or null when no record is attached. In this class the view-model lists
        /// are filled only by MLogicBox_AddConnectorEvent and RestoreLogicBoxConnectors.
        /// </summary>
        protected bool InsertOutputConnector(ConnectorDataObj connObj, int index)
        {
            if (mLogicBox == null)
                return false;
            else
                return mLogicBox.InsertOutputConnector(connObj, index);
        }

        public ConnectorDataObj AddOutputConnector(string name, ConnectorDataType t)
        {
            if (mLogicBox == null)
                return null;
            else
                return mLogicBox.AddOutputConnector(name, t);
        }
        public ConnectorDataObj AddInputConnector(string name, ConnectorDataType t)
        {
            if (mLogicBox == null)
                return null;
            else
                return mLogicBox.AddInputConnector(name, t);
        }

        public ConnectorDataObj RemoveOutputConnector(string uuid)
        {
            if (mLogicBox == null)
                return null;
            else
                return mLogicBox.RemoveOutputConnector(uuid);
        }
        public ConnectorDataObj RemoveInputConnector(string uuid)
        {
            if (mLogicBox == null)
                return null;
            else
                return mLogicBox.RemoveInputConnector(uuid);
        }

        /// <summary>
        /// Subclasses set the node's name, colors and default connectors here, usually through one
        /// of the InitNodeViewStyle helpers. It runs every time a view model is linked.
        /// </summary>
        protected abstract void InitNodeView();
        #endregion

        #region ##### 實作 ICheckValidation 介面 #####
        /// <summary>
        /// Remembers the result of the last CheckValidation so subclasses can consult it.
        /// </summary>
        protected bool IsError { get; set; } = false;
        /// <summary>
        /// Runs the subclass's DoValidation, stores the negated result in IsError and marks the
        /// control as error or OK through CommonDataObj. The value returned is the one DoValidation
        /// gave.
        /// </summary>
        public bool CheckValidation()
        {
            bool rtn;

            rtn = DoValidation();
            IsError = !rtn;
            if (IsError)
                CommonDataObj.ShowControlError(this);
            else
                CommonDataObj.ShowControlOK(this);

            return rtn;
        }

        /// <summary>
        /// Subclasses override this with their own checks. The default accepts every node.
        /// </summary>
        protected virtual bool DoValidation()
        {
            return true;
        }
        #endregion

        #region ### 編輯器資料與畫面處理 ###
        /// <summary>
        /// 從編輯器 Tab 啟動新增 LogicBox 時，進行初始化畫面及資料設定
        /// </summary>
        public void InitData()
        {
            // Full refresh, equivalent to InitData(false).
            InitData(false);
        }

        /// <summary>
        /// 初始化畫面及資料設定
        /// </summary>
        /// <param name="isOnlyUpdateValue">是否只更新內容（優先序應比 name 低）</param>
        public virtual void InitData(Boolean isOnlyUpdateValue)
        {
            // Both objects are required, so calling this before both links are set does nothing.
            // The tag is always copied. With isOnlyUpdateValue set it stops there and leaves the
            // connectors, name and position alone.
            if (mViewModel == null || mLogicBox == null)
                return;

            titleControl.TagStr = mLogicBox.Tag;

            if (isOnlyUpdateValue)
                return;

            // Connectors are rebuilt before the name and position are copied. The view model is
            // also given the view the record points to, which after LinkLogicBox is this control.
            RestoreLogicBoxConnectors();
            mViewModel.Name = mLogicBox.Name;
            mViewModel.X = mLogicBox.X;
            mViewModel.Y = mLogicBox.Y;
            mViewModel.LogicBoxView = mLogicBox.LogicBoxView;
        }

        /// <summary>
        /// 載入後更新 LogicBox 座標
        /// </summary>
        public void UpdatePosition()
        {
            // Copies only the coordinates, for use after loading, without touching the connectors
            // or the name.
            if (mViewModel == null || mLogicBox == null)
                return;

            mViewModel.X = mLogicBox.X;
            mViewModel.Y = mLogicBox.Y;
        }

        /// <summary>
        /// For each incoming pair, copies the value into the first existing entry with the same
        /// KEY. Keys the record lacks are ignored and never added, and if a key appears twice in
        /// dataList the later value wins. Afterwards only the tag is refreshed on screen, through
        /// InitData(true).
        /// </summary>
        public void SetLogicData(List<KeyValueDataObj> dataList)
        {
            if (mLogicBox == null)
                return;

            int ownCount = mLogicBox.DataList.Count;
            int count = dataList.Count;
            KeyValueDataObj owmKeyValue = null;
            KeyValueDataObj keyValue = null;

            //更新資料列表值
            for (int i=0;i< count;i++)
            {
                keyValue = dataList[i];
                for (int j=0;j< ownCount;j++)
                {
                    owmKeyValue = mLogicBox.DataList[j];

                    if (keyValue.KEY.Equals(owmKeyValue.KEY))
                    {
                        owmKeyValue.VALUE = keyValue.VALUE;
                        break;
                    }

                }
            }

            InitData(true);
        }

        /// <summary>
        /// 將畫面資訊寫入到區塊資料物件
        /// </summary>
        /// <returns></returns>
        public virtual bool SaveData()
        {
            // Writes the view's type, name and position back to the record; it is the reverse of
            // InitData. Returns false, having written nothing, unless both objects are linked.
            // Subclasses override it to save more fields.
            if (mViewModel == null || mLogicBox == null)
                return false;
            
            mLogicBox.LogicType = LogicType;
            mLogicBox.Name = mViewModel.Name;
            mLogicBox.X = mViewModel.X;
            mLogicBox.Y = mViewModel.Y;

            return true;
        }

        /// <summary>
        /// Empty hook for the IUpdateVariable interface; subclasses refresh their variable
        /// selections here.
        /// </summary>
        public virtual void UpdateVariable()
        {
        }
        #endregion

        #region ### json 序列化相關函數 ###
        /// <summary>
        /// Reads the JSON stored under key and deserializes it into result. It returns false and
        /// leaves result unchanged when there is no record, no stored string, or when Json.NET
        /// throws.
        /// </summary>
        protected bool GetDeserializeObj<T>(String key, ref T result)
        {
            Boolean rtn = false;

            if (mLogicBox == null)
                return rtn;

            String retStr = mLogicBox.GetDataString(key);
            if (retStr.IsStrNull())
                return rtn;

            try
            {
                result = JsonConvert.DeserializeObject<T>(retStr);
                rtn = true;
            }
            catch (Exception)
            {
            }
            return rtn;
        }

        /// <summary>
        /// Serializes result with Json.NET and stores the text under key on the record. Any
        /// exception from serializing or storing is swallowed and reported only as false.
        /// </summary>
        protected bool SetSerializeObj<T>(String key, T result)
        {
            Boolean rtn = false;

            if (mLogicBox == null)
                return rtn;

            try
            {
                String retStr = JsonConvert.SerializeObject(result);
                mLogicBox.SetDataString(key, retStr);
                rtn = true;
            }
            catch (Exception)
            {
            }
            return rtn;
        }
        #endregion

        #region ### 共用函數 ###
        /// <summary>
        /// Returns null unless variable sync with the Arduino is on and the variable has an index
        /// of zero or more. Otherwise it builds four bytes: the read command, the data type, then
        /// the index in little-endian order. For index 300 (0x012C) the last two bytes are 0x2C and
        /// 0x01. Only the low 16 bits of the index are sent.
        /// </summary>
        public byte[] GetReadVariableCmd(VariableObj varObj)
        {
            byte[] cmd = null;

            if (varObj == null || !gDataObj.IsArduinoVariableSync)
                return cmd;

            int varIx = -1;
            varIx = gDataObj.GetVariableIx(varObj);
            if (varIx >= 0)
            {
                MemoryStream ms = new MemoryStream();
                ms.WriteByte(ArduinoProtocol.CMD_DEBUG_READ_VAR);
                ms.WriteByte((byte)varObj.Type);
                ms.WriteByte((byte)varIx);
                ms.WriteByte((byte)(varIx >> 8));
                cmd = ms.ToArray();
            }
            return cmd;
        }

        /// <summary>
        /// Empty handler, so changes to ParentCodeBlockView have no side effects.
        /// </summary>
        private static void ParentCodeBlockView_PropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        protected static String GetVariableSourceCode(VariableObj varObj)
        {
            return GetVariableSourceCode(varObj, false);
        }

        /// <summary>
        /// A constant is printed as its Value parsed as a base-10 integer. A non-constant integer
        /// gives its display Name when isShowSource is set, and its GetCodeVariable text otherwise.
        /// Null input and non-constant variables of any other type give an empty string.
        /// </summary>
        protected static String GetVariableSourceCode(VariableObj varObj, bool isShowSource)
        {
            String rtn = "";

            if (varObj == null)
                return rtn;

            if (varObj.IsConst)
            {
                rtn = StringUtil.ParseInt32(varObj.Value, 10).ToString();
            }
            else
            {
                if (varObj.Type == DataTypeEnum.Integer)
                {
                    if (isShowSource)
                        rtn = varObj.Name;
                    else
                        rtn = varObj.GetCodeVariable();
                }
            }
            return rtn;
        }

        /// <summary>
        /// Switches editing, mouse hits and focus together, so a disabled combo box can neither be
        /// typed into nor opened.
        /// </summary>
        protected void EnableComboBox(ComboBox cmb, bool isEn)
        {
            cmb.IsEditable = isEn;
            cmb.IsHitTestVisible = isEn;
            cmb.Focusable = isEn;
        }
        #endregion

        #region ### AddSource 共用函數 ###
        /// <summary>
        /// Writes one call line: funcName(name,val); followed by a line break, with the name in
        /// green, the value in red and the punctuation in black. For example, digitalWrite, 13,
        /// HIGH gives digitalWrite(13,HIGH);
        /// </summary>
        protected void AddSource_CommonNameValue(Paragraph pg, String funcName, string name, String val)
        {
            pg.Inlines.Add(new Run(String.Format("{0}(", funcName)) { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new Run(name) { Foreground = SOURCE_BRUSH_VAIRABLE_NAME });
            pg.Inlines.Add(new Run(",") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new Run(val) { Foreground = SOURCE_BRUSH_VALUE });
            pg.Inlines.Add(new Run(");") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new LineBreak());
        }

        protected void AddSource_AnalogWrite(Paragraph pg, string name, string val)
        {
            AddSource_CommonNameValue(pg, "analogWrite", name, val);
        }

        protected void AddSource_DigitalWrite(Paragraph pg, string name, string val)
        {
            AddSource_CommonNameValue(pg, "digitalWrite", name, val);
        }

        protected void AddSource_PinMode(Paragraph pg, string pinNo, String mode)
        {
            AddSource_CommonNameValue(pg, "pinMode", pinNo, mode);
        }

        protected void AddSource_PulseIn(Paragraph pg, string name, string val)
        {
            AddSource_CommonNameValue(pg, "pulseIn", name, val);
        }

        /// <summary>
        /// One-argument form: the value is written in red between funcName( and ); and a line break
        /// follows.
        /// </summary>
        protected void AddSource_CommonNameValue(Paragraph pg, String funcName, String val)
        {
            pg.Inlines.Add(new Run(String.Format("{0}(", funcName)) { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new Run(val) { Foreground = SOURCE_BRUSH_VALUE });
            pg.Inlines.Add(new Run(");") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new LineBreak());
        }

        /// <summary>
        /// Writes tone(pin,freq,duration); with all three arguments in the value color, then a line
        /// break.
        /// </summary>
        protected void AddSource_Tone(Paragraph pg, string pinNo, string strFreq, string strDuration)
        {
            pg.Inlines.Add(new Run(String.Format("tone(")) { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new Run(pinNo) { Foreground = SOURCE_BRUSH_VALUE });
            pg.Inlines.Add(new Run(",") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new Run(strFreq) { Foreground = SOURCE_BRUSH_VALUE });
            pg.Inlines.Add(new Run(",") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new Run(strDuration) { Foreground = SOURCE_BRUSH_VALUE });
            pg.Inlines.Add(new Run(");") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new LineBreak());
        }

        protected void AddSource_Delay(Paragraph pg, string val)
        {
            AddSource_CommonNameValue(pg, "delay", val);
        }
        protected void AddSource_Delay(Paragraph pg, string val, string unit)
        {
            AddSource_CommonNameValue(pg, "delay", val);
        }

        protected void AddSource_DelayMicro(Paragraph pg, string val)
        {
            AddSource_CommonNameValue(pg, "delayMicroseconds", val);
        }

        protected void AddSource_SerialWrite(Paragraph pg, string val)
        {
            AddSource_CommonNameValue(pg, "Serial.write", val);
        }

        /// <summary>
        /// Appends the text unchanged in the code color and ends the line; AddSource_Comment below
        /// does the same in the comment color.
        /// </summary>
        protected void AddSource_Code(Paragraph pg, string val)
        {
            pg.Inlines.Add(new Run(val) { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new LineBreak());
        }

        protected void AddSource_Comment(Paragraph pg, string val)
        {
            pg.Inlines.Add(new Run(val) { Foreground = SOURCE_BRUSH_COMMENT });
            pg.Inlines.Add(new LineBreak());
        }

        /// <summary>
        /// Writes a counting loop starting at 1 with an empty body. For loopValue i and loopCount
        /// 10 the header is for(i = 1; i &lt;= 10; i++ ). A loopCount of exactly -1 puts TRUE in
        /// place of the condition. No line break follows the closing brace.
        /// </summary>
        protected void AddSource_Loop(Paragraph pg, string loopValue, string loopCount)
        {
            pg.Inlines.Add(new Run("for(") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new Run(loopValue) { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new Run(" = 1; ") { Foreground = SOURCE_BRUSH_CODE }); //for loop初始值
            if ("-1".Equals(loopCount))
            {
                pg.Inlines.Add(new Run(" TRUE") { Foreground = SOURCE_BRUSH_CODE });
            }
            else
            {
                pg.Inlines.Add(new Run(loopValue) { Foreground = SOURCE_BRUSH_CODE });
                pg.Inlines.Add(new Run(" <= ") { Foreground = SOURCE_BRUSH_CODE });
                pg.Inlines.Add(new Run(loopCount) { Foreground = SOURCE_BRUSH_VALUE });
            }
            pg.Inlines.Add(new Run("; ") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new Run(loopValue) { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new Run("++ )") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new LineBreak());
            pg.Inlines.Add(new Run("{"));
            pg.Inlines.Add(new LineBreak());
            pg.Inlines.Add(new Run("}"));
        }

        /// <summary>
        /// Writes (valA op valB ) with no line break, so callers can embed it in a larger
        /// expression.
        /// </summary>
        protected void AddSource_CommonOperate(Paragraph pg, string valA, string op, string valB)
        {
            pg.Inlines.Add(new Run("(") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new Run(valA + " ") { Foreground = SOURCE_BRUSH_VALUE });
            pg.Inlines.Add(new Run(op + " ") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new Run(valB) { Foreground = SOURCE_BRUSH_VALUE });
            pg.Inlines.Add(new Run(" )") { Foreground = SOURCE_BRUSH_CODE });
        }

        /// <summary>
        /// Writes valA = valB; without a line break.
        /// </summary>
        protected void AddSource_Equation(Paragraph pg, string valA, string valB)
        {
            pg.Inlines.Add(new Run(valA) { Foreground = SOURCE_BRUSH_VALUE });
            pg.Inlines.Add(new Run(" = ") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new Run(valB) { Foreground = SOURCE_BRUSH_VALUE });
            pg.Inlines.Add(new Run(";") { Foreground = SOURCE_BRUSH_CODE });
        }

        /// <summary>
        /// Opens a switch block with a brace that only AddSource_Default closes. Callers must emit
        /// the switch, then the cases, then default, or the braces will not match.
        /// </summary>
        protected void AddSourceSwitch(Paragraph pg, string switchVal)
        {
            pg.Inlines.Add(new Run("switch ") { Foreground = SOURCE_BRUSH_PRESERVED_WORD });
            pg.Inlines.Add(new Run("(" + switchVal + "){") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new LineBreak());
        }

        /// <summary>
        /// Writes one case label and an empty break. With isStr set, the value is wrapped in double
        /// quotes.
        /// </summary>
        protected void AddSource_CaseinSwitch(Paragraph pg, String caseVal, Boolean isStr)
        {
            pg.Inlines.Add(new Run("  case ") { Foreground = SOURCE_BRUSH_PRESERVED_WORD });
            if (isStr)
            {
                pg.Inlines.Add(new Run("\"" + caseVal + "\":") { Foreground = SOURCE_BRUSH_CODE });
            }
            else
            {
                pg.Inlines.Add(new Run( caseVal + ":") { Foreground = SOURCE_BRUSH_CODE });
            }
            pg.Inlines.Add(new LineBreak());
            pg.Inlines.Add(new Run("    break") { Foreground = SOURCE_BRUSH_PRESERVED_WORD });
            pg.Inlines.Add(new Run(";") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new LineBreak());
        }

        /// <summary>
        /// Writes the default branch with its break and closes the brace opened by AddSourceSwitch.
        /// </summary>
        protected void AddSource_Default(Paragraph pg)
        {
            pg.Inlines.Add(new Run("  default") { Foreground = SOURCE_BRUSH_PRESERVED_WORD });
            pg.Inlines.Add(new Run(":") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new LineBreak());
            pg.Inlines.Add(new Run("    break") { Foreground = SOURCE_BRUSH_PRESERVED_WORD });
            pg.Inlines.Add(new Run(";") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new LineBreak());
            pg.Inlines.Add(new Run("}"));
        }

        protected void AddSource_CompareStr(Paragraph pg, String strA, String strB, String op)
        {
            //strcmp(strVarA, strVarB)==0
            pg.Inlines.Add(new Run("(strcmp(") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new Run(strA) { Foreground = SOURCE_BRUSH_VALUE });
            pg.Inlines.Add(new Run(",") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new Run(strB) { Foreground = SOURCE_BRUSH_VALUE });
            // op supplies the comparison, for example ==0 gives (strcmp(a,b)==0). This last run
            // has no color of its own.
            pg.Inlines.Add(new Run(")" + op + ")") );
        }

        /// <summary>
        /// Writes a declaration such as int count = 0; and ends the line. The value is inserted as
        /// given.
        /// </summary>
        protected void AddSource_Initial_Int(Paragraph pg, String varName, String varValue)
        {
            //int VariableA = DefVal(0);
            pg.Inlines.Add(new Run(String.Format("int {0} = {1};", varName, varValue)) { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new LineBreak());
        }

        /// <summary>
        /// Writes varA = digitalRead(pin); with the pin in the variable-name color.
        /// </summary>
        protected void AddSource_DigitalRead(Paragraph pg, String varA, String pinNo)
        {
            pg.Inlines.Add(new Run(varA) { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new Run(" = digitalRead(") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new Run(pinNo) { Foreground = SOURCE_BRUSH_VAIRABLE_NAME });
            pg.Inlines.Add(new Run(");") { Foreground = SOURCE_BRUSH_CODE });
            pg.Inlines.Add(new LineBreak());
        }

        protected void AddSource_SetServo(Paragraph pg, String servoID, String varA)
        {
            AddSource_CommonNameValue(pg, "ServoSetAngle", servoID, varA);
        }

        /// <summary>
        /// 建構 Python 語法必須移除每一行後面的分號
        /// </summary>
        /// <param name="pg"></param>
        /// <returns></returns>
        protected Paragraph AddPythonSource_RemoveSemicolon(Paragraph pg)
        {
            Paragraph newPG = new Paragraph();
            for (int i = 0; i < pg.Inlines.Count; i++)
            {
                Inline item = pg.Inlines.ElementAt(i); //取得集合中的元素
                String txt = item.ContentStart.GetTextInRun(LogicalDirection.Forward); //取文字
                if (txt != null && txt.Length > 1 && txt.EndsWith(";")) //如果有分號則移除
                {
                    txt = txt.Replace(";", "");
                }

                //套入新的集合
                Inline newItem;
                if (item is LineBreak)
                {
                    newItem = new LineBreak();
                }
                else
                {
                    newItem = new Run(txt);
                }
                newItem.Foreground = item.Foreground;
                newPG.Inlines.Add(newItem);
            }
            return newPG;
        }
        #endregion

        #region ### Node 介面 Style 相關設定 ###
        /// <summary>
        /// Structure style: it shows the title variable area by default.
        /// </summary>
        protected void InitNodeViewStyle_Structure(string titleKey)
        {
            InitNodeViewStyle_Structure(titleKey, true);
        }

        /// <summary>
        /// Sets the localized title, clears all connectors without adding any, applies the
        /// structure colors and icon, and shows the clone button. The play button's visibility is
        /// not changed. Does nothing without a view model.
        /// </summary>
        protected void InitNodeViewStyle_Structure(string titleKey, bool isUpdateTitle)
        {
            if (mViewModel == null)
                return;

            mViewModel.Name = R.getStr(titleKey);  //"高階結構"
            mViewModel.InputConnectors.Clear();
            mViewModel.OutputConnectors.Clear();

            mViewModel.NodeFillBrush = gDataObj.Brush_Structure;
            mViewModel.NodeBorderBrush = gDataObj.Brush_Dark_Structure;
            titleControl.setTitleTextColor(gDataObj.Brush_TitleText_Structure);
            titleControl.setTitleImg(gDataObj.IconTitleStructure);
            this.Foreground = gDataObj.Brush_NodeText_Structure;

            UpdateTitleInfo(isUpdateTitle);

            ShowCloneBtn(true);
        }

        /// <summary>
        /// The short form adds the Do/Next connectors, leaves isUpdateTitle false and shows the
        /// play button; the Function overload uses the same defaults.
        /// </summary>
        protected void InitNodeViewStyle_Module(string titleKey)
        {
            InitNodeViewStyle_Module(titleKey, true, false, true);
        }

        /// <summary>
        /// Clears both connector lists first. If addConnector is set, one Do input and one Next
        /// output are then added through the record; with no record attached, those two calls
        /// return null without adding anything. After that it applies the module colors and icon,
        /// sets the title and the play button, and shows the clone button.
        /// </summary>
        protected void InitNodeViewStyle_Module(string titleKey, bool addConnector, bool isUpdateTitle, bool isShowPlay)
        {
            mViewModel.Name = R.getStr(titleKey);  //"高階模組"
            mViewModel.InputConnectors.Clear();
            mViewModel.OutputConnectors.Clear();
            if (addConnector == true)
            {
                AddInputConnector(R.getStr("LB_Do"), ConnectorDataType.DO);
                AddOutputConnector(R.getStr("LB_Next"), ConnectorDataType.NEXT);
            }

            mViewModel.NodeFillBrush = gDataObj.Brush_Module;
            mViewModel.NodeBorderBrush = gDataObj.Brush_Dark_Module;
            titleControl.setTitleTextColor(gDataObj.Brush_TitleText_Module);
            titleControl.setTitleImg(gDataObj.IconTitleModule);
            this.Foreground = gDataObj.Brush_NodeText_Module;

            UpdateTitleInfo(isUpdateTitle);
            ShowPlayBtn(isShowPlay);
            ShowCloneBtn(true);
        }

        protected void InitNodeViewStyle_Function(string titleKey)
        {
            InitNodeViewStyle_Function(titleKey, true, false, true);
        }

        /// <summary>
        /// Same sequence as the module style, but with the function colors and icon.
        /// </summary>
        protected void InitNodeViewStyle_Function(string titleKey, bool addConnector, bool isUpdateTitle, bool isShowPlay)
        {
            mViewModel.Name = R.getStr(titleKey); //"自訂函數";
            mViewModel.InputConnectors.Clear();
            mViewModel.OutputConnectors.Clear();

            if (addConnector == true)
            {
                AddInputConnector(R.getStr("LB_Do"), ConnectorDataType.DO);
                AddOutputConnector(R.getStr("LB_Next"), ConnectorDataType.NEXT);
            }

            mViewModel.NodeFillBrush = gDataObj.Brush_Function;
            mViewModel.NodeBorderBrush = gDataObj.Brush_Dark_Function;
            titleControl.setTitleTextColor(gDataObj.Brush_TitleText_Function);
            titleControl.setTitleImg(gDataObj.IconTitleFunction);
            this.Foreground = gDataObj.Brush_NodeText_Function;

            UpdateTitleInfo(isUpdateTitle);
            ShowPlayBtn(isShowPlay);
            ShowCloneBtn(true);
        }

        /// <summary>
        /// Same sequence with the operator colors and icon. This overload has no play-button
        /// argument and leaves its visibility alone.
        /// </summary>
        protected void InitNodeViewStyle_Arithmetic(string titleKey, bool addConnector, bool isUpdateTitle)
        {
            mViewModel.Name = R.getStr(titleKey); //"數學與邏輯判斷";
            mViewModel.InputConnectors.Clear();
            mViewModel.OutputConnectors.Clear();

            if (addConnector == true)
            {
                AddInputConnector(R.getStr("LB_Do"), ConnectorDataType.DO);
                AddOutputConnector(R.getStr("LB_Next"), ConnectorDataType.NEXT);
            }

            mViewModel.NodeFillBrush = gDataObj.Brush_Operator;
            mViewModel.NodeBorderBrush = gDataObj.Brush_Dark_Operator;
            titleControl.setTitleTextColor(gDataObj.Brush_TitleText_Operator);
            titleControl.setTitleImg(gDataObj.IconTitleOperator);
            this.Foreground = gDataObj.Brush_NodeText_Operator;

            UpdateTitleInfo(isUpdateTitle);
            ShowCloneBtn(true);
        }
        #endregion

        #region
        /// <summary>
        /// Refills the combo box with the current integer variables, then puts the constants back
        /// at the top in list order. A selection is kept only if it pointed at a constant: with OFF
        /// and ON in front and ON selected, index 1 is selected again. A selected variable is not
        /// restored. An empty or null constant list returns before anything is refilled.
        /// </summary>
        protected void CommonUpdateIntegerVariableWithConst(ComboBox box, List<VariableObj> constList)
        {
            //找出目前選擇的非 const 項目
            int selIx = -1;
            int constCount = 0;
            if (constList == null || constList.Count <= 0)
                return;

            constCount = constList.Count;
            if (box.SelectedIndex >= 0 && box.SelectedIndex < constCount)
                selIx = box.SelectedIndex;

            //更新目前 debug 中的 integer 型態的變數清單
            gDataObj.FillVariableNameInComboBoxWithType(box, DataTypeEnum.Integer);

            //將前面的 const 定義重新塞回目前的清單中
            for (int i=0;i<constCount;i++)
            {
                box.Items.Insert(i, constList[i]);
            }

            //還原選擇項目
            if (selIx >= 0)
                box.SelectedIndex = selIx;
        }

        /// <summary>
        /// Two integer constants, OFF = 0 and ON = 100, in that order; index 0 is always OFF.
        /// </summary>
        protected List<VariableObj> CreateConst_OnOff()
        {
            List<VariableObj> constList = new List<VariableObj>()
            {
                { gDataObj.CreateConstVariable_Int("OFF", 0) },
                { gDataObj.CreateConstVariable_Int("ON", 100) }
            };

            return constList;
        }

        /// <summary>
        /// Localized low and high constants with the values 0 and 100; low comes first.
        /// </summary>
        protected List<VariableObj> CreateConst_HighLow()
        {
            List<VariableObj> constList = new List<VariableObj>()
            {
                { gDataObj.CreateConstVariable_Int(R.getStr("Digital_Low"), 0) },
                { gDataObj.CreateConstVariable_Int(R.getStr("Digital_High"), 100) }
            };

            return constList;
        }

        /// <summary>
        /// Localized clockwise = 0 and counterclockwise = 1.
        /// </summary>
        protected List<VariableObj> CreateConst_ClockDirection()
        {
            List<VariableObj> constList = new List<VariableObj>()
            {
                { gDataObj.CreateConstVariable_Int(R.getStr("LB_Motor_Clockwise"), 0) },
                { gDataObj.CreateConstVariable_Int(R.getStr("LB_Motor_Counterclockwise"), 1) }
            };

            return constList;
        }

        /// <summary>
        /// Works on a temporary copy so that varObj is replaced only when the lookup succeeds. On
        /// failure the caller keeps its previous value.
        /// </summary>
        protected Boolean CommonGetIntVariableFromBox(ComboBox box, ref VariableObj varObj)
        {
            VariableObj tmpObj = varObj;
            Boolean rtn = gDataObj.GetVariableObjFromComboBox(box, DataTypeEnum.Integer, ref tmpObj);
            if (rtn)
                varObj = tmpObj;
            return rtn;
        }
        #endregion
    }
}
