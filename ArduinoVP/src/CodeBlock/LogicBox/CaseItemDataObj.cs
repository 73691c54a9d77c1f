/*
 * Holds one case of a switch block: its comma-separated values, its position in the order and the
 * connector leading to the block it runs. Only CaseValue, Index and ConnectorID are serialized, so
 * the connector object, switch variable and manager must be set again after loading.
 * GetZenveVo_Init needs VarSwitch whenever CaseValue is not empty, and it turns the values into
 * one C condition that is true when the variable matches any of them.
 */
using ArduinoVP.CodeBlock.DataType;
using CommUtil;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;
using System.Windows;

namespace ArduinoVP.CodeBlock.LogicBox
{
    public class CaseItemDataObj : IComparable
    {
        [JsonIgnore]
        private static CommonDataObj gDataObj = CommonDataObj.GetInstance();

        [JsonIgnore]
        private ConnectorDataObj mConnector = null;

        public string CaseValue { get; set; }
        public int Index { get; set; }
        public string ConnectorID { get; set; }

        [JsonIgnore]
        public VariableObj VarSwitch { get; set; }

        [JsonIgnore]
        public LogicBoxManager LBManager { get; set; }

        /// <summary>
        /// Keeps ConnectorID in step with the connector; passing null clears the ID to an empty
        /// string.
        /// </summary>
        public void SetConnector(ConnectorDataObj conn) {
            mConnector = conn;
            if (conn != null) {
                ConnectorID = conn.UUID;
            } else {
                ConnectorID = "";
            }
        }

        public ConnectorDataObj GetConnector() {
            return mConnector;
        }

        /// <summary>
        /// LBManager must be set whenever a connector is attached; the method returns null when
        /// either the connector or its logic box is missing.
        /// </summary>
        public LBViewBase GetLinkedLBView() {
            LBViewBase vLinkedLBView = null;
            if (mConnector != null) {
                LogicBoxData vLb = LBManager.GetCommonLogicBox(mConnector);
                if (vLb != null) {
                    vLinkedLBView = vLb.LogicBoxView;
                }
            }
            return vLinkedLBView;
        }


        /// <summary>
        /// Sorts by ascending Index; a null or non-case object ranks before this one.
        /// </summary>
        public int CompareTo(object obj) {
            if (obj == null)
                return 1;

            CaseItemDataObj otherObj = obj as CaseItemDataObj;
            if (otherObj == null)
                return 1;

            if (otherObj.Index > this.Index)
                return -1;
            else if (otherObj.Index < this.Index)
                return 1;
            else
                return 0;
        }


        public string GetZenveVo_Init()
        {
            // An empty value list yields a condition that is never true.
            if (StringUtil.IsStrNull(CaseValue)) {
                return "if (0)";
            }

            StringBuilder code = new StringBuilder();

            string vVarCode = VarSwitch.GetCodeVariable();
            bool vIsString = VarSwitch.Type == DataTypeEnum.String;
            string[] strArray = CaseValue.Split(',');
            string vVal = "";
            int vValInt = 0;

            // The leading 0 lets every clause begin with ||, so when no entry is usable the
            // condition stays plain 0.
            code.Append("if ( 0 ");
            foreach (string caseValue in strArray) {
                vVal = caseValue.Trim();
                if (vIsString) {
                    // One quote is stripped from each end before the value is wrapped again; for
                    // example, 'on' becomes "on" and produces strcmp(var,"on") == 0 on its own
                    // line.
                    if (vVal.StartsWith("'") || vVal.StartsWith("\"")) {
                        vVal = vVal.Substring(1);
                    }
                    if (vVal.EndsWith("'") || vVal.EndsWith("\"")) {
                        vVal = vVal.Substring(0, vVal.Length - 1);
                    }
                    if (!StringUtil.IsStrNull(vVal)) {
                        vVal = "\"" + vVal + "\"";
                        code.AppendLine(string.Format(" || ( strcmp({0},{1}) == 0 )", vVarCode, vVal));
                    }
                } else {
                    // int.MaxValue is the fallback passed in, so any entry that parses to it is
                    // skipped; for example, " 2, 5" gives ( var == 2 ) and ( var == 5 ).
                    vValInt = StringUtil.ParseInt32(vVal, int.MaxValue);
                    if (vValInt != int.MaxValue) {
                        code.AppendLine(string.Format(" || ( {0} == {1} )", vVarCode, vValInt));
                    }
                }
            }
            code.Append(")");

            return code.ToString();
        }

    }
}
