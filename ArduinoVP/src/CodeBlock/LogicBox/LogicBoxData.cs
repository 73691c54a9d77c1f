/*
 * Serializable model of one logic box: position, name, task, the input and output connector lists,
 * and a key-value DataList that the view classes use to store their settings as strings or JSON.
 * The Get and Set helpers find entries through GetKVObj, and the setters create an entry on the
 * first write. The connector add, insert and remove calls update the lists before raising
 * AddConnectorEvent or RemoveConnectorEvent, so subscribers see the new state. TriggerTaskID
 * spreads a task ID through linked boxes via LBManager, and members marked JsonIgnore or excluded
 * by the ShouldSerialize methods stay out of saved JSON.
 */
using ArduinoVP.CodeBlock.Model;
using CommUtil;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ArduinoVP.CodeBlock.LogicBox
{
    /// <summary>
    /// 此邏輯方塊資料
    /// </summary>
    public class LogicBoxData
    {
        /// <summary>
        /// Raised after a connector is put into Inputs or Outputs. It carries the connector, its
        /// direction and, for inserts, the index.
        /// </summary>
        public event AddConnectorEventHandler AddConnectorEvent;
        public event RemoveConnectorEventHandler RemoveConnectorEvent;

        /// <summary>
        /// 取得 CommonDataObj 的 Instance
        /// </summary>
        private static CommonDataObj gDataObj = CommonDataObj.GetInstance();

        /// <summary>
        /// 設定 Serializer 不要寫 mViewModel 這個Property
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializemViewModel()
        {
            // Json.NET calls ShouldSerialize<Member> methods and skips the member when they return
            // false.
            return false;
        }

        /// <summary>
        /// 設定 Serializer 不要寫 LinkNodeViewModel 這個Property
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeLinkNodeViewModel()
        {
            return false;
        }

        /// <summary>
        /// 不需要JSON序列化的任務索引
        /// </summary>
        [JsonIgnore]
        public int BrivetorTaskIx { get; set; }

        /// <summary>
        /// 取得 Brivetor task index 的中文對應字串
        /// 如果沒有對應的 index 則會自動取得 Other
        /// </summary>
        /// <returns></returns>
        public string GetBrivetorTaskName()
        {
            // The lookup, including the fallback for unknown indices, is done by the shared
            // CommonDataObj.
            return gDataObj.GetBrivetorTaskName(BrivetorTaskIx);
        }

        /// <summary>
        /// The constructor assigns a new GUID. When Json.NET fills a deserialized box, the saved
        /// value replaces it.
        /// </summary>
        public string UUID;

        public double X { get; set; }
        public double Y { get; set; }
        public int ZIndex { get; set; }

        public string Name { get; set; }
        public int TaskID { get; set; }
        public string Tag { get; set; }

        public List<ConnectorDataObj> Inputs;
        public List<ConnectorDataObj> Outputs;
        public List<KeyValueDataObj> DataList;

        public LogicBoxType LogicType { get; set; }

        /// <summary>
        /// 對應的Link
        /// </summary>
        [JsonIgnore]
        public LogicBoxLinker Linker { get; set; }

        /// <summary>
        /// View Logic Box
        /// </summary>
        [JsonIgnore]
        public LBViewBase LogicBoxView { get; set; }

        /// <summary>
        /// TriggerTaskID uses it to find neighbouring boxes, and it is excluded from JSON like the
        /// other runtime links.
        /// </summary>
        [JsonIgnore]
        public LogicBoxManager LBManager { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        public LogicBoxData()
        {
            UUID = Guid.NewGuid().ToString();

            // The lists start empty, so lookups and adds work without null checks.
            Inputs = new List<ConnectorDataObj>();
            Outputs = new List<ConnectorDataObj>();
            DataList = new List<KeyValueDataObj>();
        }

        /// <summary>
        /// 取得整數參數
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defVal"></param>
        /// <returns></returns>
        public int GetDataInt(string key, int defVal)
        {
            // defVal is returned when the key is missing. Otherwise StringUtil.ParseInt32 converts
            // the stored text, with defVal as its fallback.
            int ret = defVal;

            //取出對應 Key Value
            KeyValueDataObj kvObj = GetKVObj(key);
            if (kvObj != null)
            {
                ret = StringUtil.ParseInt32(kvObj.VALUE, defVal);
            }

            return ret;
        }

        /// <summary>
        /// 設定整數參數
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        public void SetDataInt(string key, int val)
        {
            // Keys rejected by StringUtil.IsStrNull are ignored, and nothing is stored for them.
            if (StringUtil.IsStrNull(key))
            {
                return;
            }

            //取出對應 Key Value
            KeyValueDataObj kvObj = GetKVObj(key);

            // The entry is created on the first write and overwritten afterwards, so each key
            // appears once. For example, 5 is stored as the text 5.
            if (kvObj == null)
            {
                kvObj = AddNewDataKV(key);
            }

            kvObj.VALUE = val.ToString();
        }

        /// <summary>
        /// 取得字串參數
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetDataString(string key)
        {
            // An absent key reads as an empty string.
            string ret = "";

            //取出對應 Key Value
            KeyValueDataObj kvObj = GetKVObj(key);
            if (kvObj != null)
            {
                ret = kvObj.VALUE;
            }

            return ret;
        }

        /// <summary>
        /// 設定字串參數
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        public void SetDataString(string key, string val)
        {
            if (StringUtil.IsStrNull(key))
            {
                return;
            }

            //取出對應 Key Value
            KeyValueDataObj kvObj = GetKVObj(key);

            if (kvObj == null)
            {
                kvObj = AddNewDataKV(key);
            }

            // A null val is stored as null.
            kvObj.VALUE = val;
        }

        /// <summary>
        /// 取得物件參數
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public T GetDataObject<T>(string key)
        {
            // A missing key and JSON that fails to deserialize both give default(T), so callers
            // cannot tell the two apart.
            T ret = default(T);

            //取出對應 Key Value
            KeyValueDataObj kvObj = GetKVObj(key);
            if (kvObj != null)
            {
                try
                {
                    ret = JsonConvert.DeserializeObject<T>(kvObj.VALUE);
                }
                catch (Exception)
                {
                }
            }

            return ret;
        }

        /// <summary>
        /// 設定物件參數
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="obj"></param>
        public void SetDataObject<T>(string key, T obj)
        {
            if (StringUtil.IsStrNull(key))
            {
                return;
            }

            //取出對應 Key Value
            KeyValueDataObj kvObj = GetKVObj(key);

            // The entry exists before serialization is tried. A serializer exception therefore
            // leaves a new entry with no value, or an existing entry with its old value.
            if (kvObj == null)
            {
                kvObj = AddNewDataKV(key);
            }

            try
            {
                kvObj.VALUE = JsonConvert.SerializeObject(obj);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 取得 DataList 中對應的 Key Value 資料
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public KeyValueDataObj GetKVObj(string key)
        {
            KeyValueDataObj retObj = null;
            if (StringUtil.IsStrNull(key))
            {
                return retObj;
            }

            // Linear search with case-sensitive string Equals, where the first matching entry
            // wins.
            foreach (var item in DataList)
            {
                if (key.Equals(item.KEY))
                {
                    retObj = item;
                    break;
                }
            }

            return retObj;
        }

        /// <summary>
        /// 增加新的Key Value
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private KeyValueDataObj AddNewDataKV(string key)
        {
            // Appends without checking for an existing key; the setters call it only after
            // GetKVObj found nothing.
            KeyValueDataObj retObj = new KeyValueDataObj();
            retObj.KEY = key;

            DataList.Add(retObj);
            return retObj;
        }

        /// <summary>
        /// 插入 output 端點
        /// </summary>
        /// <param name="connObj"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool InsertOutputConnector(ConnectorDataObj connObj, int index)
        {
            // Always reports success. An index outside 0 to Outputs.Count makes List.Insert throw
            // before the event fires.
            bool isOk = true;

            Outputs.Insert(index, connObj);

            if (AddConnectorEvent != null)
            {
                AddConnectorEvent(this, new ConnectorEventArgs(connObj, ConnectorDirection.OUTPUT, index));
            }

            return isOk;
        }

        /// <summary>
        /// 加入 output 端點
        /// </summary>
        /// <param name="name"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public ConnectorDataObj AddOutputConnector(string name, ConnectorDataType t)
        {
            ConnectorDataObj conn = new ConnectorDataObj(t);
            conn.Name = name;

            // The connector is in the list before subscribers are told about it.
            Outputs.Add(conn);

            if (AddConnectorEvent != null)
            {
                AddConnectorEvent(this, new ConnectorEventArgs(conn, ConnectorDirection.OUTPUT));
            }

            return conn;
        }

        /// <summary>
        /// 加入 input 端點
        /// </summary>
        /// <param name="name"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public ConnectorDataObj AddInputConnector(string name, ConnectorDataType t)
        {
            ConnectorDataObj conn = new ConnectorDataObj(t);
            conn.Name = name;

            Inputs.Add(conn);

            if (AddConnectorEvent != null)
            {
                AddConnectorEvent(this, new ConnectorEventArgs(conn, ConnectorDirection.INPUT));
            }

            return conn;
        }

        /// <summary>
        /// 代入 uuid 移除 output 端點
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public ConnectorDataObj RemoveOutputConnector(string uuid)
        {
            ConnectorDataObj retConn = null;

            // Only the first connector with a matching UUID is removed. When none matches, null is
            // returned and no event fires.
            for (int i = 0; i < Outputs.Count; ++i)
            {
                var conn = Outputs[i];
                if (conn.UUID.Equals(uuid))
                {
                    retConn = conn;
                    Outputs.RemoveAt(i);

                    if (RemoveConnectorEvent != null)
                    {
                        RemoveConnectorEvent(this, new ConnectorEventArgs(conn, ConnectorDirection.OUTPUT));
                    }

                    break;
                }
            }

            return retConn;
        }

        /// <summary>
        /// 代入 uuid 移除 input 端點
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public ConnectorDataObj RemoveInputConnector(string uuid)
        {
            ConnectorDataObj retConn = null;

            for (int i = 0; i < Inputs.Count; ++i)
            {
                var conn = Inputs[i];
                if (conn.UUID.Equals(uuid))
                {
                    retConn = conn;
                    Inputs.RemoveAt(i);

                    if (RemoveConnectorEvent != null)
                    {
                        RemoveConnectorEvent(this, new ConnectorEventArgs(conn, ConnectorDirection.INPUT));
                    }

                    break;
                }
            }

            return retConn;
        }

        /// <summary>
        /// 改變 TaskID
        /// </summary>
        /// <returns></returns>
        public void TriggerTaskID(int taskID)
        {
            // A program start box is never changed here, so the walk does not pass through it.
            if (LogicType == LogicBoxType.L_PROGRAM_START)
            {
                //不可以一前遺後(因為起始就會給0)
                return;
            }
            // TaskID is set before recursing, so a box reached again with the same ID returns at
            // once. This ends the walk on cycles and on links followed back from the other side.
            if (TaskID != taskID)
            {
                //先設定自己
                TaskID = taskID;
                // A multi-proc box passes the ID on to its jobs instead of following its own
                // connectors.
                if (LogicType == LogicBoxType.M_MULTI_PROC)
                {
                    if (LogicBoxView != null)
                    {
                        LBView_MultiProc lb = LogicBoxView as LBView_MultiProc;
                        if (lb != null)
                        {
                            foreach (var job in lb.mJobList)
                            {
                                if (job != null)
                                {
                                    job.TriggerTaskID(taskID);
                                }
                            }
                        }
                    }
                }
                else
                {
                    //連接向下黨
                    LogicBoxData nextLB = null;
                    //向下連接
                    foreach (var outObj in Outputs)
                    {
                        // Every output and input connector is stamped with the ID, and linked
                        // boxes are visited downstream and upstream. LBManager is dereferenced
                        // here, so it must be set on boxes that have connectors.
                        outObj.TaskID = taskID;
                        nextLB = LBManager.GetCommonLogicBox(outObj);
                        if (nextLB != null)
                        {
                            nextLB.TriggerTaskID(taskID);
                        }
                    }

                    //向上連接
                    foreach (var outObj in Inputs)
                    {
                        outObj.TaskID = taskID;
                        nextLB = LBManager.GetCommonLogicBoxFrom(outObj);
                        if (nextLB != null)
                        {
                            nextLB.TriggerTaskID(taskID);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// 複製 DataList list 內容至 dest
        /// </summary>
        /// <param name="destBox"></param>
        public void CopyDataListTo(LogicBoxData destBox)
        {
            // The destination's existing entries are discarded first, then each entry is copied
            // through Clone in order.
            destBox.DataList.Clear();
            foreach (KeyValueDataObj item in DataList)
            {
                destBox.DataList.Add(item.Clone());
            }
        }
    }
}
