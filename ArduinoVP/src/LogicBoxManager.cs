/*
 * Keeps one program graph in memory: logic box data, the connections between their connectors, the
 * views built for those boxes, and a tag-to-view lookup. Add and remove methods update the
 * matching collections. SaveSerialize and LoadSerialize write and read the identity fields, then
 * the box and connection lists as length-prefixed JSON blocks. After a load, RestoreLogicBox
 * builds the canvas nodes first and then binds the connections to their connectors. GetTaskLinkers
 * starts one linker per connected output of the program start box, and ResetLogicBoxLinker clears
 * what a previous run left. The GetLogicBox and GetCommonLogicBox helpers follow connections from
 * connector UUIDs to the boxes that own them, and insert a multi-process box wherever one output
 * feeds several targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using ArduinoVP.CodeBlock;
using ArduinoVP.CodeBlock.LogicBox;
using ArduinoVP.CodeBlock.Model;
using ArduinoVP.Events;
using ArduinoVP.Utils;
using CommUtil;
using Newtonsoft.Json;

namespace ArduinoVP {
    public class LogicBoxManager {
        
        /// <summary>
        /// Shared singleton. It creates views by logic type and holds the registry of user-code
        /// views, so that registry changes whenever views are restored or removed here.
        /// </summary>
        private static CommonDataObj gDataObj = CommonDataObj.GetInstance();
        /// <summary>
        /// Count of reserved zero bytes that SaveSerialize writes first and LoadSerialize skips.
        /// Both sides must use the same size, or every later field is read from the wrong offset.
        /// </summary>
        private static readonly int RESV_BUF_SIZE = 256;

        // * 在device view,此處表示connection object
        // * 在custom module view,此處表示custom module by LogicBoxManager 之 LogicBoxData
        private LogicBoxData mProgramStart;
        /// <summary>
        /// Data model of every box in the graph, including the multi-process boxes added by
        /// GetCommonLogicBox. This list and mConnList are what gets serialized.
        /// </summary>
        private List<LogicBoxData> mLogicBoxList;
        private List<ConnectionDataObj> mConnList;
        /// <summary>
        /// Views are kept apart from the data list, so removing a view leaves its data in place and
        /// removing data leaves its view in place.
        /// </summary>
        private List<LBViewBase> mLogicBoxViewList;
        /// <summary>
        /// Maps a box tag to its view. Only views whose linked box has a non-empty tag are entered,
        /// and a later view with the same tag replaces the earlier one.
        /// </summary>
        private Hashtable mLB_Tag_Map;
        
        public event EventHandler<EventArgs> ModuleInfoChanged;
        public event EventHandler<EventArgs> ModuleRemoveEvent;
        public event EventHandler<ObjectEventArgs> RemoveConnectionEvent;
        
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool IsModule { get; set; }
        public string UUID { get; set; }
        /// <summary>
        /// Changed by AddReference and RemoveReference and saved with the manager; nothing in this
        /// class acts when it reaches zero.
        /// </summary>
        public int RefCount { get; set; }
        public int TaskID { get; set; }

        public List<LogicBoxData> GetLogicBoxList() {
            return mLogicBoxList;
        }

        public void NotifyRemove() {
            if (ModuleRemoveEvent != null)
                ModuleRemoveEvent(this, new EventArgs());
        }


        public bool IsEmpty() {
            return mLogicBoxList.Count == 0;
        }

        public void AddReference() {
            RefCount++;
        }

        public void RemoveReference() {
            RefCount--;
        }

        /// <summary>
        /// The lists must exist before Reset, which clears them and sets the program start to null.
        /// Each new manager gets a fresh GUID, which LoadSerialize overwrites with the saved one.
        /// </summary>
        public LogicBoxManager() {
            mLogicBoxList = new List<LogicBoxData>();
            mLogicBoxViewList = new List<LBViewBase>();
            mConnList = new List<ConnectionDataObj>();
            mLB_Tag_Map = new Hashtable();
            UUID = Guid.NewGuid().ToString();
            Description = "";
            DisplayName = "";
            Reset();

        }


        /// <summary>
        /// A null argument is ignored, so this cannot clear the program start; only Reset sets it
        /// back to null.
        /// </summary>
        public void SetProgramStart(LogicBoxData startBox) {
            if (startBox != null) {
                mProgramStart = startBox;
            }
        }

        public void AddLogicBoxView(LBViewBase view) {
            if (null == view) {
                return;
            }

            // A view that is already in the list is ignored, so its tag-map entry is written only
            // when it is first added.
            if (!mLogicBoxViewList.Contains(view)) {
                mLogicBoxViewList.Add(view);
                if (view.LinkLogicBox != null && !StringUtil.IsStrNull(view.LinkLogicBox.Tag)) {
                    mLB_Tag_Map[view.LinkLogicBox.Tag] = view;
                }

            }
        }
        public void AddConnectionData(ConnectionDataObj connObj) {
            if (null == connObj) {
                return;
            }
            if (!mConnList.Contains(connObj)) {
                mConnList.Add(connObj);
            }
        }

        /// <summary>
        /// Reverses AddLogicBoxView: drops the view from the list and the tag map, unregisters
        /// user-code views from the shared registry, then closes the view. The box data stays in
        /// mLogicBoxList until RemoveLogicBoxData is called.
        /// </summary>
        public void RemoveLogicBoxView(LBViewBase view) {
            if (null == view) {
                return;
            }
            mLogicBoxViewList.Remove(view);
            if (view.LinkLogicBox != null && !StringUtil.IsStrNull(view.LinkLogicBox.Tag)) {
                mLB_Tag_Map.Remove(view.LinkLogicBox.Tag);
            }
            if (view.LinkLogicBox != null && view.LinkLogicBox.LogicType == LogicBoxType.M_USER_CODE) {
                gDataObj.RemoveLBUserCode(view as LBView_UserCoding);
            }
            view.CloseView();
        }

        /// <summary>
        /// The tag map is keyed by box tag, so removing the data here also drops the map entry for
        /// the view linked to this box.
        /// </summary>
        public void RemoveLogicBoxData(LogicBoxData boxData) {
            if (boxData != null) {
                mLogicBoxList.Remove(boxData);
                if (!StringUtil.IsStrNull(boxData.Tag)) {
                    mLB_Tag_Map.Remove(boxData.Tag);
                }
            }
        }

        /// <summary>
        /// Moves a view's tag-map entry when its box tag is renamed. Example: with "A" mapped to
        /// view V, UpdateTagKey("A", "B") leaves only "B" mapped to V. An unknown oldKey adds
        /// nothing, and an empty newKey only removes the old entry.
        /// </summary>
        public void UpdateTagKey(string oldKey, string newKey) {
            LBViewBase lv = null;
            if (!StringUtil.IsStrNull(oldKey)) {
                lv = mLB_Tag_Map[oldKey] as LBViewBase;
            }
            if (lv != null) {
                mLB_Tag_Map.Remove(oldKey);
            }
            if (!StringUtil.IsStrNull(newKey) && lv != null) {
                mLB_Tag_Map[newKey] = lv;
            }
        }

        /// <summary>
        /// device view remove custom module 時必須要移除 custom module 相關所有 data
        /// </summary>
        public void RemoveCustomModuleData(LogicBoxManager lbMgr) {
            if (lbMgr == null) {
                return;
            }
            string uuid = lbMgr.UUID;
            // Walks backward so that RemoveAt does not shift entries still to be checked. A box
            // matches only if it is a custom module whose stored manager UUID equals lbMgr's.
            // Views and the tag map are not touched.
            for (int i = mLogicBoxList.Count-1; i >= 0; i--) {
                LogicBoxData lbd = mLogicBoxList[i];
                if (lbd.LogicType == LogicBoxType.M_CUSTOM_MODULE && uuid.Equals(lbd.GetDataString(LBView_CustomModule.KEY_LB_MANAGER_UUID))) {
                    mLogicBoxList.RemoveAt(i);
                }
            }
        }

        

        public void RemoveConnectionAttached(ConnectorViewModel connectorView) {
            // Does nothing when no handler is subscribed; this method only raises the event and
            // removes nothing itself.
            if (null == connectorView || RemoveConnectionEvent == null) {
                return;
            }
            ImpObservableCollection<ConnectionViewModel> conns = connectorView.AttachedConnections;
            if (conns != null && conns.Count > 0) {
                // Iterates from the end so that a handler which removes the connection from
                // AttachedConnections does not shift the items not yet raised.
                for (int i = conns.Count - 1; i >= 0; i--) {
                    RemoveConnectionEvent(this, new ObjectEventArgs(conns[i]));
                }
            }
        }

        /// <summary>
        /// Before the connection is dropped, the box that owns its destination input connector is
        /// passed task ID 0 through TriggerTaskID.
        /// </summary>
        public void RemoveConnectionData(ConnectionDataObj connObj) {
            if (connObj == null) {
                return;
            }
            LogicBoxData box = GetLogicBox_Do(connObj.DestUUID);
            if (box != null) {
                box.TriggerTaskID(0);
            }
            mConnList.Remove(connObj);
        }

        public void RemoveRangeConnectionData(ICollection<ConnectionViewModel> conns) {
            // Null or empty input does nothing. Otherwise each view model's ConnData goes through
            // RemoveConnectionData in turn.
            if (conns == null || conns.Count == 0) {
                return;
            }
            foreach (ConnectionViewModel conn in conns) {
                RemoveConnectionData(conn.ConnData);
            }
        }

        /// <summary>
        /// Closes every view but keeps it in the list; Reset is what empties the collections.
        /// </summary>
        public void CloseAllLogicBoxView() {
            foreach (LBViewBase lbView in mLogicBoxViewList) {
                lbView.CloseView();
            }
        }

        /// <summary>
        /// Stops at the first view whose SaveData returns false, so the views after it are not
        /// saved, and returns false.
        /// </summary>
        public bool SaveAllLogicBoxViewData() {
            bool ok = true;
            foreach (LBViewBase lbView in mLogicBoxViewList) {
                if (!lbView.SaveData()) {
                    ok = false;
                    break;
                }
            }
            return ok;
        }

        


        public void Reset() {
            mLogicBoxList.Clear();
            mLogicBoxViewList.Clear();
            mConnList.Clear();
            mLB_Tag_Map.Clear();
            mProgramStart = null;
        }

        public void AddLogicBox(LogicBoxData startBox) {
            if (startBox != null) {
                mLogicBoxList.Add(startBox);
            }
        }


        /// <summary>
        /// Writes an Int32 byte count followed by the UTF-8 JSON of obj. An empty serialized string
        /// writes a count of 0 and no bytes, and ReadSerializeBlock then leaves its target
        /// unchanged.
        /// </summary>
        private void WriteSerializeBlock(BinaryWriter bw, Object obj) {
            string str = null;
            int len = 0;
            Byte[] objBlock = null;
            str = JsonConvert.SerializeObject(obj);
            if (!StringUtil.IsStrNull(str)) {
                objBlock = System.Text.Encoding.UTF8.GetBytes(str);
                len = objBlock.Length;
            }
            bw.Write(len);
            if (len > 0) {
                bw.Write(objBlock);
            }

        }

        /// <summary>
        /// Record order: 256 zero bytes, DisplayName, IsModule, UUID, Description, RefCount, then
        /// the box list and the connection list as JSON blocks. Any exception returns false,
        /// possibly after part of the record has already been written to the stream.
        /// </summary>
        public bool SaveSerialize(BinaryWriter bw) {

            bool ok = false;
            byte[] tmpBuf = new byte[RESV_BUF_SIZE];

            try {
                bw.Write(tmpBuf);   // for reserved use
                // BinaryWriter writes strings length-prefixed and throws on null, so a null
                // DisplayName, UUID or Description makes the whole save return false.
                bw.Write(DisplayName);
                bw.Write(IsModule);
                bw.Write(UUID);
                bw.Write(Description);
                bw.Write(RefCount);
                WriteSerializeBlock(bw, mLogicBoxList);
                WriteSerializeBlock(bw, mConnList);
                ok = true;
            }
            catch (Exception ) {

            }

            return ok;
        }

        /// <summary>
        /// Reads the Int32 count and, when it is positive, replaces obj with the deserialized
        /// value. A count of 0 keeps the caller's existing object.
        /// </summary>
        private void ReadSerializeBlock<T>(BinaryReader br, ref T obj) {
            string str = null;
            int len = 0;

            len = br.ReadInt32();
            if (len > 0) {
                str = System.Text.Encoding.UTF8.GetString(br.ReadBytes(len));
                obj = JsonConvert.DeserializeObject<T>(str);
            }

        }

        /// <summary>
        /// Must read the fields in exactly the order SaveSerialize writes them. The two lists are
        /// replaced, but views, the tag map and the program start are not rebuilt; RestoreLogicBox
        /// does that. On an exception it returns false, and fields read before the failure stay
        /// assigned.
        /// </summary>
        public bool LoadSerialize(BinaryReader br) {

            bool ok = false;

            try {
                br.ReadBytes(RESV_BUF_SIZE);
                DisplayName = br.ReadString();
                IsModule = br.ReadBoolean();
                UUID = br.ReadString();
                Description = br.ReadString();
                RefCount = br.ReadInt32();
                ReadSerializeBlock(br, ref mLogicBoxList);
                ReadSerializeBlock(br, ref mConnList);
                ok = true;
            }
            catch (Exception ) {

            }

            return ok;

        }


        public void RestoreLogicBox(MainWindowViewModel viewModel, ProgramSpaceView psView) {
            // Boxes must be restored first, because connections are bound by looking up connector
            // view models on the nodes this step creates.
            RestoreLogicBoxViewModel(viewModel, psView);
            RestoreConnectionViewModel(viewModel);
        }

        /// <summary>
        /// Builds a view for each loaded box, registers it, and hooks it into the program space
        /// view. A program start box becomes mProgramStart, and if there are several the last one
        /// wins. User-code views join the shared registry, and custom module views get their event
        /// handlers.
        /// </summary>
        private void RestoreLogicBoxViewModel(MainWindowViewModel viewModel, ProgramSpaceView psView) {
            foreach (LogicBoxData lbd in mLogicBoxList) {
                LBViewBase lbView = LogicBoxViewModelFactory(viewModel, lbd);
                if (lbView != null) {
                    AddLogicBoxView(lbView);
                    if (lbView.LinkLogicBox.LogicType == LogicBoxType.L_PROGRAM_START) {
                        mProgramStart = lbView.LinkLogicBox;
                    }
                    if (lbView.LinkLogicBox.LogicType == LogicBoxType.M_USER_CODE) {
                        gDataObj.AddLBUserCode(lbView as LBView_UserCoding);
                    }
                    psView.viewAddCloneEvent(lbView);

                    LBView_CustomModule cm = lbView as LBView_CustomModule;
                    if (cm != null) {
                        psView.AddEventHandleCustomModule(cm);
                    }
                }
            }
        }



        /// <summary>
        /// Sets both fields, then raises ModuleInfoChanged if a handler is subscribed.
        /// </summary>
        public void SetModuleInfo(string name, string description) {
            DisplayName = name;
            Description = description;
            if (ModuleInfoChanged != null)
                ModuleInfoChanged(this, new EventArgs());
        }

        /// <summary>
        /// A connection's source is an output connector, so this searches output connectors, while
        /// FindDestConnector searches input connectors.
        /// </summary>
        public ConnectorViewModel FindSrcConnector(MainWindowViewModel viewModel, string uuid) {
            return CommonFindConnector(viewModel, uuid, false);
        }

        public ConnectorViewModel FindDestConnector(MainWindowViewModel viewModel, string uuid) {
            return CommonFindConnector(viewModel, uuid, true);
        }

        /// <summary>
        /// Returns the first connector with a matching UUID, in node order. A null view model or
        /// code block, an empty node list or an empty UUID gives null.
        /// </summary>
        private ConnectorViewModel CommonFindConnector(MainWindowViewModel viewModel, string uuid, Boolean isInput) {
            ConnectorViewModel found = null;
            if (viewModel == null || viewModel.CodeBlock==null || viewModel.CodeBlock.Nodes.Count <= 0 || StringUtil.IsStrNull(uuid)) {
                return found;
            }

            foreach (NodeViewModel node in viewModel.CodeBlock.Nodes) {
                if (isInput) {
                    foreach (ConnectorViewModel conn in node.InputConnectors) {
                        if (uuid.Equals(conn.UUID)) {
                            found = conn;
                            break;
                        }
                    }
                }
                else {
                    foreach (ConnectorViewModel conn in node.OutputConnectors) {
                        if (uuid.Equals(conn.UUID)) {
                            found = conn;
                            break;
                        }
                    }
                }
                if (found != null) {
                    break;
                }
            }

            return found;
        }


        /// <summary>
        /// A connection view model is added to the code block only when both its source and
        /// destination connectors are found. Otherwise it is not shown, but its data stays in
        /// mConnList.
        /// </summary>
        private void RestoreConnectionViewModel(MainWindowViewModel viewModel) {
            foreach (ConnectionDataObj co in mConnList) {
                ConnectionViewModel cvm = new ConnectionViewModel();
                cvm.ConnData = co;
                ConnectorViewModel inNode = FindSrcConnector(viewModel, co.SrcUUID);
                if (inNode != null) {
                    cvm.SourceConnector = inNode;
                    ConnectorViewModel outNode = FindDestConnector(viewModel, co.DestUUID);
                    if (outNode != null) {
                        cvm.DestConnector = outNode;
                        viewModel.CodeBlock.Connections.Add(cvm);
                    }
                }
            }
        }


        /// <summary>
        /// Creates the view for the box type through the shared object. Multi-process boxes get no
        /// canvas node; every other box gets a node at its saved X, Y position. Returns null when
        /// the type yields no view.
        /// </summary>
        private LBViewBase LogicBoxViewModelFactory(MainWindowViewModel viewModel, LogicBoxData dataBox) {
            LBViewBase lbView = gDataObj.CreateLogicBoxByType(dataBox.LogicType);
            if (lbView != null) {
                lbView.SetLogicBoxManager(this);
                if (dataBox.LogicType != LogicBoxType.M_MULTI_PROC) {
                    viewModel.CreateNode(new Point(dataBox.X, dataBox.Y), lbView);
                }
                lbView.LinkLogicBox = dataBox;
            }
            return lbView;
        }

        public void UpdateAllVariable() {
            foreach (LBViewBase lbView in mLogicBoxViewList) {
                lbView.UpdateVariable();
            }
        }

        /// <summary>
        /// 取得結果為: spot(input do) -source 被那一個 logic box 所選取
        /// </summary>
        /// <param name="do_uuid">spot(input do) uuid</param>
        /// <returns></returns>
        public LogicBoxData GetLogicBox_Do(string do_uuid) {
            // Returns the first box, in list order, that owns an input connector with this UUID.
            // An empty UUID or no match gives null.
            LogicBoxData box = null;
            if (StringUtil.IsStrNull(do_uuid)) {
                return box;
            }

            foreach (LogicBoxData bd in mLogicBoxList) {
                foreach (ConnectorDataObj cdo in bd.Inputs) {
                    if (do_uuid.Equals(cdo.UUID)) {
                        box = bd;
                        break;
                    }
                }
                if (box != null) {
                    break;
                }

            }

            return box;
        }

        /// <summary>
        /// 取得結果為: spot(output do) -destination 返回那一個 logic box 做控制
        /// </summary>
        /// <param name="from_uuid">start知所有的output do uuid</param>
        /// <returns></returns>
        public LogicBoxData GetLogicBox_From(string from_uuid) {
            // Same search as GetLogicBox_Do, but over output connectors: returns the box that owns
            // the output with this UUID.
            LogicBoxData box = null;
            if (StringUtil.IsStrNull(from_uuid)) {
                return box;
            }
            foreach (LogicBoxData bd in mLogicBoxList) {
                foreach (ConnectorDataObj cdo in bd.Outputs) {
                    if (from_uuid.Equals(cdo.UUID)) {
                        box = bd;
                        break;
                    }
                }
                if (box != null) {
                    break;
                }
            }
            return box;
        }

        /// <summary>
        /// Appends matches to the caller's list without clearing it and returns how many were
        /// appended, so for a non-empty list the count and the list length differ. An empty
        /// src_uuid returns 0.
        /// </summary>
        public int FindConnectionsBySrc(string src_uuid, IList<ConnectionDataObj> list) {

            int count = 0;

            if (StringUtil.IsStrNull(src_uuid)) {
                return count;
            }

            foreach (ConnectionDataObj cdo in mConnList) {
                if (src_uuid.Equals(cdo.SrcUUID)) {
                    count++;
                    list.Add(cdo);
                }
            }

            return count;
        }

        /// <summary>
        /// Returns only the first connection that ends at this input; later ones with the same
        /// destination are not reported.
        /// </summary>
        public ConnectionDataObj FindConnectionByDest(string dest_uuid) {
            ConnectionDataObj cdo_f = null;
            if (StringUtil.IsStrNull(dest_uuid)) {
                return cdo_f;
            }

            foreach (ConnectionDataObj cdo in mConnList) {
                if (dest_uuid.Equals(cdo.DestUUID)) {
                    cdo_f = cdo;
                    break;
                }
            }

            return cdo_f;
        }

        /// <summary>
        /// Finds the multi-process view whose job list already holds this exact box object, so
        /// GetCommonLogicBox can reuse that view instead of creating another.
        /// </summary>
        private LBView_MultiProc FindExistMultiProc(LogicBoxData box) {
            LBView_MultiProc found = null;
            foreach (LBViewBase lbv in mLogicBoxViewList) {
                LBView_MultiProc mp = lbv as LBView_MultiProc;
                if (mp != null) {
                    foreach (LogicBoxData bd in mp.mJobList) {
                        if (bd == box) {
                            found = mp;
                            break;
                        }
                    }
                    if (found != null) {
                        break;
                    }
                }
            }
            return found;
        }
        /// <summary>
        /// Clears the linking state left by GetTaskLinkers: each box's linker, module ID and task
        /// ID. It then removes every multi-process box, and its view, that GetCommonLogicBox added.
        /// </summary>
        public void ResetLogicBoxLinker() {
            foreach (LogicBoxData bd in mLogicBoxList) {
                bd.Linker = null;
                if (bd.LogicBoxView != null) {
                    bd.LogicBoxView.ModuleID = 0;
                    bd.LogicBoxView.TaskID = 0;
                }
            }
            // remove multi-proc logic view
            for (int i = mLogicBoxList.Count-1; i >= 0; i--) {
                LogicBoxData bd = mLogicBoxList[i];
                if (bd.LogicType == LogicBoxType.M_MULTI_PROC) {
                    if (bd.LogicBoxView != null) {
                        mLogicBoxViewList.Remove(bd.LogicBoxView);
                    }
                    mLogicBoxList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Resolves the box an output connector leads to. With no outgoing connection it returns
        /// null; with exactly one, the box owning its destination input; with two or more, a
        /// multi-process box whose job list holds every destination box in connection order.
        /// </summary>
        public LogicBoxData GetCommonLogicBox(ConnectorDataObj spot) {
            LogicBoxData next = null;

            
            if (spot == null) {
                return next;
            }
                
           
            // find try multi proc here
            IList<ConnectionDataObj> list = new List<ConnectionDataObj>();
            int count = FindConnectionsBySrc(spot.UUID, list);
            if (count <= 0) {
                return next;
            }
            else if (count == 1) {
                next = GetLogicBox_Do(list[0].DestUUID);
            }
            else {                
                // Example: an output connected to boxes A, B and C yields a new multi-process box
                // with jobs A, B, C, added to both the box and view lists. A later call for the
                // same output finds A in that job list and returns the same box. Reuse is decided
                // only from the first destination.
                LogicBoxData temp = null;
                temp = GetLogicBox_Do(list[0].DestUUID);
                LBView_MultiProc mproc = FindExistMultiProc(temp);
                if (mproc == null) {
                    mproc = new LBView_MultiProc();
                    mproc.LinkLogicBox = new LogicBoxData();
                    mproc.LinkLogicBox.LogicType = LogicBoxType.M_MULTI_PROC;
                    mproc.LinkLogicBox.LBManager = this;
                    mproc.LinkLogicBox.LogicBoxView = mproc;
                    AddLogicBox(mproc.LinkLogicBox);
                    
                    AddLogicBoxView(mproc);
                    for (int i = 0; i < count; i++) {
                        temp = GetLogicBox_Do(list[i].DestUUID);
                        mproc.mJobList.Add(temp);
                    }
                }
                next = mproc.LinkLogicBox;
                
            }
            return next;

        }
        

        /// <summary>
        /// Builds one linker per output of the program start box that leads to a box. Task IDs
        /// start at taskID, which is advanced by reference so the caller can keep numbering.
        /// Example: taskID 1 and outputs X, Y, Z with Y unconnected gives X task 1 and Z task 2,
        /// leaves taskID at 3, and returns 2.
        /// </summary>
        public int GetTaskLinkers(List<LogicBoxLinker> mLinkerList, ref int taskID) {
            int count = 0;
            if (mProgramStart == null) {
                return count;
            }
             foreach (ConnectorDataObj output in mProgramStart.Outputs) {
                
                LogicBoxLinker linker = new LogicBoxLinker(this);
                LogicBoxData next = GetCommonLogicBox(output);
                // create logicboxlinker here!!
                if (next != null) {
                    linker.TaskID = taskID++;
                    next.Linker = linker;
                    // The target box must already have a view, as it does after RestoreLogicBox or
                    // for a multi-process box; otherwise this dereferences null.
                    next.LogicBoxView.TaskID = linker.TaskID;

                    linker.SetLogicBox(null, next);

                    mLinkerList.Add(linker);
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// DO connectors are looked up among the inputs and every other type among the outputs.
        /// Returns the first connector of that type, or null; me must not be null.
        /// </summary>
        public ConnectorDataObj GetCommonConnector(LogicBoxData me, ConnectorDataType t) {
            ConnectorDataObj connector = null;
            if (ConnectorDataType.DO == t) {
                foreach (ConnectorDataObj cdo in me.Inputs) {
                    if (cdo.Type == t) {
                        connector = cdo;
                        break;
                    }
                }
            }
            else {
                foreach (ConnectorDataObj cdo in me.Outputs) {
                    if (cdo.Type == t) {
                        connector = cdo;
                        break;
                    }
                }
            }
            return connector;
        }
        public ConnectorDataObj GetConnector_Next(LogicBoxData me) {
            return GetCommonConnector(me, ConnectorDataType.NEXT);
        }

        public ConnectorDataObj GetConnector_True(LogicBoxData me) {
            return GetCommonConnector(me, ConnectorDataType.TRUE);
        }

        public ConnectorDataObj GetConnector_False(LogicBoxData me) {
            return GetCommonConnector(me, ConnectorDataType.FALSE);
        }

        public ConnectorDataObj GetConnector_Do(LogicBoxData me) {
            return GetCommonConnector(me, ConnectorDataType.DO);
        }

        /// <summary>
        /// Walks one step backward: finds the first connection that ends at this input and returns
        /// the box owning its source output. Returns null if either step finds nothing.
        /// </summary>
        public LogicBoxData GetCommonLogicBoxFrom(ConnectorDataObj spot) {
            LogicBoxData lbd = null;

            if (spot == null) {
                return lbd;
            }

            ConnectionDataObj cdod = FindConnectionByDest(spot.UUID);
            if (cdod == null) {
                return lbd;
            }

            lbd = GetLogicBox_From(cdod.SrcUUID);

            return lbd;
        }


        /// <summary>
        /// Chains GetCommonConnector and GetCommonLogicBox. A box with no connector of that type
        /// gives null, and fan-out can return a multi-process box.
        /// </summary>
        public LogicBoxData GetCommonLogicBox(LogicBoxData me, ConnectorDataType t) {
            return GetCommonLogicBox(GetCommonConnector(me, t));
        }

        
        public LogicBoxData GetLogicBox_Next(LogicBoxData me) {
            return GetCommonLogicBox(me, ConnectorDataType.NEXT);
        }

        public LogicBoxData GetLogicBox_True(LogicBoxData me) {
            return GetCommonLogicBox(me, ConnectorDataType.TRUE);
        }

        public LogicBoxData GetLogicBox_False(LogicBoxData me) {
            return GetCommonLogicBox(me, ConnectorDataType.FALSE);
        }


        /// <summary>
        /// Passes the values to the view registered under tag. Empty data, an empty tag or an
        /// unknown tag does nothing.
        /// </summary>
        public void UpdateLogicBoxValue(string tag, List<KeyValueDataObj> dataList) {

            if (dataList == null || dataList.Count <= 0 || StringUtil.IsStrNull(tag)) {
                return;
            }
            LBViewBase lbView = mLB_Tag_Map[tag] as LBViewBase;
            if (lbView != null) {
                lbView.SetLogicData(dataList);
            }
        }

        /// <summary>
        /// Counts data boxes, so multi-process boxes added during linking are included until
        /// ResetLogicBoxLinker removes them.
        /// </summary>
        public int GetNodeItemCount() {
            int cnt = 0;
            if (mLogicBoxList != null) {
                cnt = mLogicBoxList.Count;
            }
            return cnt;
        }


    }
}
