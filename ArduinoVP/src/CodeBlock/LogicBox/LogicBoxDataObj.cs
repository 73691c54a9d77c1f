using System;
using CommUtil;
using Newtonsoft.Json;
using ArduinoVP.CodeBlock.Model;
using ArduinoVP.CodeBlock.DataType;

namespace ArduinoVP.CodeBlock.LogicBox
{
    #region 連線

    /// <summary>
    /// 連線資料
    /// </summary>
    public class LinkDataObj
    {
        /// <summary>
        /// 來源端點UUID
        /// </summary>
        public string SrcConnectorUUID { get; set; }

        /// <summary>
        /// 目的端點UUID
        /// </summary>
        public string DestConnectorUUID { get; set; }
    }

    #endregion 連線

    #region 端點

    /// <summary>
    /// 端點資料
    /// </summary>
    public class ConnectorDataObj
    {
        /// <summary>
        /// 對應的 ViewModel
        /// </summary>
        [JsonIgnore]
        private ConnectorViewModel mConnectorVM;

        /// <summary>
        /// UUID
        /// </summary>
        public string UUID { get; set; }

        /// <summary>
        /// 名稱
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Task ID
        /// </summary>
        public int TaskID { get; set; }

        /// <summary>
        /// 類型
        /// </summary>
        public ConnectorDataType Type { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="t"></param>
        public ConnectorDataObj(ConnectorDataType t)
        {
            UUID = Guid.NewGuid().ToString();
            Type = t;
        }

        /// <summary>
        /// 取得連接 ViewModel
        /// </summary>
        /// <returns></returns>
        public ConnectorViewModel getConnectorViewModel()
        {
            ConnectorViewModel viewModel = null;
            
            // A new view model is made on every call and replaces the stored one; it shares this
            // connector's UUID so links can find it.
            viewModel = new ConnectorViewModel(Name);

            //同步 UUID
            viewModel.UUID = UUID;
            viewModel.SpotData = this;

            mConnectorVM = viewModel;
            return viewModel;
        }
    }

    #endregion 端點
}
