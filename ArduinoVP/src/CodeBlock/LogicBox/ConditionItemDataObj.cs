/*
 * Holds one comparison clause of a multi-clause condition and renders it as a C-style statement
 * that updates a "result" variable. FixGlobalLink rebinds non-constant operands to the shared
 * variables of the same name. CompareTo orders clauses by Index. The emitted lines only make sense
 * in ascending Index order, because only Index 0 assigns "result" while the rest combine into it.
 */
using ArduinoVP.CodeBlock.DataType;
using System;
using System.Text;
namespace ArduinoVP.CodeBlock.LogicBox
{
	public class ConditionItemDataObj : IComparable
	{
		private static CommonDataObj gDataObj = CommonDataObj.GetInstance();
		public VariableObj VarA
		{
			get;
			set;
		}
		public VariableObj VarB
		{
			get;
			set;
		}
		public ConditionOP OP
		{
			get;
			set;
		}
		public ConditionLink Link
		{
			get;
			set;
		}
		public int Index
		{
			get;
			set;
		}
		/// <summary>
		/// Unlike the arithmetic item, there is no null check here, so both operands must be set
		/// before this is called.
		/// </summary>
		public void FixGlobalLink()
		{
			if (!this.VarA.IsConst)
			{
				this.VarA = ConditionItemDataObj.gDataObj.GetVariable(this.VarA.Name);
			}
			if (!this.VarB.IsConst)
			{
				this.VarB = ConditionItemDataObj.gDataObj.GetVariable(this.VarB.Name);
			}
		}
		/// <summary>
		/// The same ordering rule as the arithmetic item: null or a different type returns 1, and
		/// otherwise a smaller Index sorts first.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj == null)
			{
				return 1;
			}
			ConditionItemDataObj conditionItemDataObj = obj as ConditionItemDataObj;
			if (conditionItemDataObj == null)
			{
				return 1;
			}
			if (conditionItemDataObj.Index > this.Index)
			{
				return -1;
			}
			if (conditionItemDataObj.Index < this.Index)
			{
				return 1;
			}
			return 0;
		}
		public string GetZenveVo_Init()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("result ");
			// Index 0 starts the value; every later clause folds in with &= for AND or |= for
			// anything else. For example, two clauses give "result = (a == b );" then "result &=
			// (...);".
			if (this.Index == 0)
			{
				stringBuilder.Append("= (");
			}
			else if (this.Link == ConditionLink.AND)
			{
				stringBuilder.Append("&= (");
			}
			else
			{
				stringBuilder.Append("|= (");
			}
			// Non-integer operands are compared with strcmp against zero, with the same operator.
			if (this.VarA.Type == DataTypeEnum.Integer)
			{
				stringBuilder.Append(this.VarA.GetCodeVariableOrConst() + " ");
				switch (this.OP)
				{
				case ConditionOP.EQUAL:
					stringBuilder.Append("== ");
					break;
				case ConditionOP.GT:
					stringBuilder.Append("> ");
					break;
				case ConditionOP.GTEQ:
					stringBuilder.Append(">= ");
					break;
				case ConditionOP.LT:
					stringBuilder.Append("< ");
					break;
				case ConditionOP.LTEQ:
					stringBuilder.Append("<= ");
					break;
				case ConditionOP.NOT_EQUAL:
					stringBuilder.Append("!= ");
					break;
				}
				// The trailing space leaves a gap before the closing ")", e.g. "(a > 5 );".
				stringBuilder.Append(this.VarB.GetCodeVariableOrConst() + " ");
			}
			else
			{
				stringBuilder.Append("strcmp(" + this.VarA.GetCodeVariableOrConst() + "," + this.VarB.GetCodeVariableOrConst() + ") ");
				switch (this.OP)
				{
				case ConditionOP.EQUAL:
					stringBuilder.Append("== 0");
					break;
				case ConditionOP.GT:
					stringBuilder.Append("> 0");
					break;
				case ConditionOP.GTEQ:
					stringBuilder.Append(">= 0");
					break;
				case ConditionOP.LT:
					stringBuilder.Append("< 0");
					break;
				case ConditionOP.LTEQ:
					stringBuilder.Append("<= 0");
					break;
				case ConditionOP.NOT_EQUAL:
					stringBuilder.Append("!= 0");
					break;
				}
			}
			stringBuilder.Append(");");
			return stringBuilder.ToString();
		}
	}
}
