/*
 * Holds one arithmetic step (a result variable, two operands and an operator) and renders it as
 * one C-style assignment statement. FixGlobalLink swaps non-constant operands for the same-named
 * variables held by the shared CommonDataObj instance. CompareTo lets steps be sorted by ascending
 * Index.
 */
using ArduinoVP.CodeBlock.DataType;
using System;
using System.Text;
namespace ArduinoVP.CodeBlock.LogicBox
{
	public class ArithmeticItemDataObj : IComparable
	{
		/// <summary>
		/// One lookup object shared by every instance; FixGlobalLink resolves variable names
		/// through it.
		/// </summary>
		private static CommonDataObj gDataObj = CommonDataObj.GetInstance();
		public VariableObj VarRes
		{
			get;
			set;
		}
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
		public ArithmeticOp AOP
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
		/// Null operands are skipped and constants are left unchanged; only named variables are
		/// replaced.
		/// </summary>
		public void FixGlobalLink()
		{
			if (this.VarA != null && !this.VarA.IsConst)
			{
				this.VarA = ArithmeticItemDataObj.gDataObj.GetVariable(this.VarA.Name);
			}
			if (this.VarB != null && !this.VarB.IsConst)
			{
				this.VarB = ArithmeticItemDataObj.gDataObj.GetVariable(this.VarB.Name);
			}
			if (this.VarRes != null && !this.VarRes.IsConst)
			{
				this.VarRes = ArithmeticItemDataObj.gDataObj.GetVariable(this.VarRes.Name);
			}
		}
		/// <summary>
		/// Null or a different type returns 1, so it sorts before this item; otherwise Index
		/// decides, e.g. this Index 2 against 5 gives -1.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj == null)
			{
				return 1;
			}
			ArithmeticItemDataObj arithmeticItemDataObj = obj as ArithmeticItemDataObj;
			if (arithmeticItemDataObj == null)
			{
				return 1;
			}
			if (arithmeticItemDataObj.Index > this.Index)
			{
				return -1;
			}
			if (arithmeticItemDataObj.Index < this.Index)
			{
				return 1;
			}
			return 0;
		}
		public string GetZenveVo_Init()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(this.VarRes.GetCodeVariable() + " = ");
			// Only an Integer result gets an expression; any other type yields just the target, "
			// = " and ";". For example, ADD with VarB a constant 3 gives the VarA code name, then
			// " + 3;".
			if (this.VarRes.Type == DataTypeEnum.Integer)
			{
				if (this.VarA.IsConst)
				{
					stringBuilder.Append(this.VarA.Value);
				}
				else
				{
					stringBuilder.Append(this.VarA.GetCodeVariable());
				}
				switch (this.AOP)
				{
				case ArithmeticOp.ADD:
					stringBuilder.Append(" + ");
					break;
				case ArithmeticOp.MINUS:
					stringBuilder.Append(" - ");
					break;
				case ArithmeticOp.MULTI:
					stringBuilder.Append(" * ");
					break;
				case ArithmeticOp.DIVIDE:
					stringBuilder.Append(" / ");
					break;
				case ArithmeticOp.MOD:
					stringBuilder.Append(" % ");
					break;
				case ArithmeticOp.AND:
					stringBuilder.Append(" & ");
					break;
				case ArithmeticOp.OR:
					stringBuilder.Append(" | ");
					break;
				case ArithmeticOp.XOR:
					stringBuilder.Append(" ^ ");
					break;
				}
				if (this.VarB.IsConst)
				{
					stringBuilder.Append(this.VarB.Value);
				}
				else
				{
					stringBuilder.Append(this.VarB.GetCodeVariable());
				}
			}
			stringBuilder.Append(";");
			return stringBuilder.ToString();
		}
	}
}
