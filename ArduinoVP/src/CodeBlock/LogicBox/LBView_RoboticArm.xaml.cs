/*
 * Edits and emits one robotic-arm step with four joints (claw, forearm, upper arm, rotating
 * platform). Each joint is switched on by one bit of EnableArm and carries an angle variable and a
 * runtime variable. InitData reads the stored values from mLogicBox and shows them in the check
 * boxes and combo boxes. DoValidation reads the controls back into the fields, and SaveData stores
 * them under the KEY_ constants only after validation passes. GetDebugPlayCmd and
 * GetZenveVo_Source run DoValidation themselves, while GetZenveVo_Init uses whatever the fields
 * already hold; all of them skip or zero out joints whose bit is clear.
 */
using System.Collections.Generic;
using ArduinoVP.CodeBlock.DataType;
using ArduinoVP.Lang;

namespace ArduinoVP.CodeBlock.LogicBox
{
	/// <summary>
	/// LBView_RoboticArm.xaml 的互動邏輯
	/// </summary>
	public partial class LBView_RoboticArm : LBViewBase

	{
		/// <summary>
		/// 模板的版本號
		/// </summary>
		public static readonly int ROBOTIC_ARM_VERSION = 1;

		/// <summary>
		/// Keys under which SaveData stores, and InitData reads, each value in mLogicBox; both
		/// sides must use the same key for saved data to load back.
		/// </summary>
		public static readonly string KEY_ROBOTIC_ARM_VERSION = "LB_ROBOTIC_ARM_VERSION";
		public static readonly string KEY_ROBOTIC_ARM_ENABLE = "LB_ROBOTIC_ARM_ENABLE";
		public static readonly string KEY_ROBOTIC_ARM_ANGEL_CLAW = "LB_ROBOTIC_ARM_ANGEL_CLAW";
		public static readonly string KEY_ROBOTIC_ARM_ANGEL_FOREARM = "LB_ROBOTIC_ARM_ANGEL_FOREARM";
		public static readonly string KEY_ROBOTIC_ARM_ANGEL_UPPER_ARM = "LB_ROBOTIC_ARM_ANGEL_UPPER_ARM";
		public static readonly string KEY_ROBOTIC_ARM_ANGEL_ROTATE_PLATFORM = "LB_ROBOTIC_ARM_ANGEL_ROTATE_PLATFORM";
		public static readonly string KEY_ROBOTIC_ARM_RUNTIME_CLAW = "LB_ROBOTIC_ARM_RUNTIME_CLAW";
		public static readonly string KEY_ROBOTIC_ARM_RUNTIME_FOREARM = "LB_ROBOTIC_ARM_RUNTIME_FOREARM";
		public static readonly string KEY_ROBOTIC_ARM_RUNTIME_UPPER_ARM = "LB_ROBOTIC_ARM_RUNTIME_UPPER_ARM";
		public static readonly string KEY_ROBOTIC_ARM_RUNTIME_ROTATE_PLATFORM = "LB_ROBOTIC_ARM_RUNTIME_ROTATE_PLATFORM";

		/// <summary>
		/// Bit mask of enabled joints: 0x1 claw, 0x2 forearm, 0x4 upper arm, 0x8 rotating platform,
		/// so claw plus upper arm gives 1 + 4 = 5. DoValidation rebuilds it from the check boxes.
		/// </summary>
		public int EnableArm { get; set; }



		/// <summary>
		/// Angle variables per joint, read and emitted only when that joint's bit is set.
		/// </summary>
		public VariableObj Angle_Claw;
		public VariableObj Angle_Forearm;
		public VariableObj Angle_UpperArm;
		public VariableObj Angle_RotatePlatform;
		/// <summary>
		/// Runtime variables per joint; their combo boxes also offer the constants in mConstList.
		/// </summary>
		public VariableObj Runtime_Claw;
		public VariableObj Runtime_Forearm;
		public VariableObj Runtime_UpperArm;
		public VariableObj Runtime_RotatePlatform;

		/// <summary>
		/// Extra entries for the runtime boxes: only mConst_ContinuePower, an integer constant of
		/// -1 labelled with the localized Robotic_Continue text.
		/// </summary>
		List<VariableObj> mConstList;
		VariableObj mConst_ContinuePower;


		public LBView_RoboticArm()
		{
			InitializeComponent();

			mConst_ContinuePower = gDataObj.CreateConstVariable_Int(R.getStr("Robotic_Continue"), -1);

			mConstList = new List<VariableObj>();
			mConstList.Add(mConst_ContinuePower);

			// Runs after mConstList is built, because it passes that list to the runtime boxes.
			UpdateVariable();
		}

		/// <summary>
		/// When nothing is selected and the box text does not parse to an integer other than -1,
		/// selects the first entry as a start value. Text "90" parses to 90 and is kept; empty
		/// text, "abc" or "-1" all yield -1 and select index 0.
		/// </summary>
		void FixComboBoxMappingConst(System.Windows.Controls.ComboBox box)
		{
			//fix comboBox with mapping const value...provide startup value
			if(box.SelectedIndex == -1)
			{
				if(CommUtil.StringUtil.ParseInt32(box.Text, -1) == -1)
				{
					box.SelectedIndex = 0;
				}
			}
		}

		protected override void InitNodeView()
		{
			// Does nothing until mViewModel is set.
			if (mViewModel == null)
				return;

			InitNodeViewStyle_Module("MW_Robotic_Arm");
		}

		public override void InitData(bool isOnlyUpdateValue)
		{
			base.InitData(isOnlyUpdateValue);

			LogicType = LogicBoxType.M_ROBOTIC_ARM;

			// A missing enable value defaults to 0, so a fresh box starts with every joint off.
			EnableArm = mLogicBox.GetDataInt(KEY_ROBOTIC_ARM_ENABLE, 0);
			Angle_Claw = mLogicBox.GetDataObject<VariableObj>(KEY_ROBOTIC_ARM_ANGEL_CLAW);
			Angle_Forearm = mLogicBox.GetDataObject<VariableObj>(KEY_ROBOTIC_ARM_ANGEL_FOREARM);
			Angle_UpperArm = mLogicBox.GetDataObject<VariableObj>(KEY_ROBOTIC_ARM_ANGEL_UPPER_ARM);
			Angle_RotatePlatform = mLogicBox.GetDataObject<VariableObj>(KEY_ROBOTIC_ARM_ANGEL_ROTATE_PLATFORM);
			Runtime_Claw = mLogicBox.GetDataObject<VariableObj>(KEY_ROBOTIC_ARM_RUNTIME_CLAW);
			Runtime_Forearm = mLogicBox.GetDataObject<VariableObj>(KEY_ROBOTIC_ARM_RUNTIME_FOREARM);
			Runtime_UpperArm = mLogicBox.GetDataObject<VariableObj>(KEY_ROBOTIC_ARM_RUNTIME_UPPER_ARM);
			Runtime_RotatePlatform = mLogicBox.GetDataObject<VariableObj>(KEY_ROBOTIC_ARM_RUNTIME_ROTATE_PLATFORM);

			// Refills the combo boxes before ShowContent selects the loaded variables in them.
			UpdateVariable();

			ShowContent();
		}

		void ShowContent()
		{
			// Each check box shows one bit; EnableArm 5 checks claw and upper arm only.
			chkClaw.IsChecked = (EnableArm & 0x1) > 0;
			chkForearm.IsChecked = (EnableArm & 0x2) > 0;
			chkUpperArm.IsChecked = (EnableArm & 0x4) > 0;
			chkRotate.IsChecked = (EnableArm & 0x8) > 0;


			CommonDataObj.CommonSetVarComboBox(Angle_Claw, cmbAngle_Claw);
			CommonDataObj.CommonSetVarComboBox(Angle_Forearm, cmbAngle_Forearm);
			CommonDataObj.CommonSetVarComboBox(Angle_UpperArm, cmbAngle_UpperArm);
			CommonDataObj.CommonSetVarComboBox(Angle_RotatePlatform, cmbAngle_Rotate);
			

			CommonDataObj.CommonSetVarComboBox(Runtime_Claw, cmbRuntime_Claw);
			// Gives each runtime box a first entry when the loaded value left it with no selection
			// and no usable integer text.
			FixComboBoxMappingConst(cmbRuntime_Claw);
			CommonDataObj.CommonSetVarComboBox(Runtime_Forearm, cmbRuntime_Forearm);
			FixComboBoxMappingConst(cmbRuntime_Forearm);
			CommonDataObj.CommonSetVarComboBox(Runtime_UpperArm, cmbRuntime_UpperArm);
			FixComboBoxMappingConst(cmbRuntime_UpperArm);
			CommonDataObj.CommonSetVarComboBox(Runtime_RotatePlatform, cmbRuntime_Rotate);
			FixComboBoxMappingConst(cmbRuntime_Rotate);
		}


		public override bool SaveData()
		{
			// If the base data fails to save, nothing of this step is stored.
			bool ret = base.SaveData();

			if(ret == false)
				return ret;

			ret = DoValidation();

			if(ret)
			{
				// The template version is stored along with the joint data.
				mLogicBox.SetDataInt(KEY_ROBOTIC_ARM_VERSION, ROBOTIC_ARM_VERSION);
				mLogicBox.SetDataInt(KEY_ROBOTIC_ARM_ENABLE, EnableArm);
				mLogicBox.SetDataObject<VariableObj>(KEY_ROBOTIC_ARM_ANGEL_CLAW, Angle_Claw);
				mLogicBox.SetDataObject<VariableObj>(KEY_ROBOTIC_ARM_ANGEL_FOREARM, Angle_Forearm);
				mLogicBox.SetDataObject<VariableObj>(KEY_ROBOTIC_ARM_ANGEL_UPPER_ARM, Angle_UpperArm);
				mLogicBox.SetDataObject<VariableObj>(KEY_ROBOTIC_ARM_ANGEL_ROTATE_PLATFORM, Angle_RotatePlatform);
				mLogicBox.SetDataObject<VariableObj>(KEY_ROBOTIC_ARM_RUNTIME_CLAW, Runtime_Claw);
				mLogicBox.SetDataObject<VariableObj>(KEY_ROBOTIC_ARM_RUNTIME_FOREARM, Runtime_Forearm);
				mLogicBox.SetDataObject<VariableObj>(KEY_ROBOTIC_ARM_RUNTIME_UPPER_ARM, Runtime_UpperArm);
				mLogicBox.SetDataObject<VariableObj>(KEY_ROBOTIC_ARM_RUNTIME_ROTATE_PLATFORM, Runtime_RotatePlatform);
			}

			return ret;
		}

		protected override bool DoValidation()
		{
			bool ret = base.DoValidation();

			if(ret)
			{
				// The mask is rebuilt from the check boxes and written to EnableArm even if
				// reading the combo boxes later fails.
				int jointMask = 0;

				if(chkClaw.IsChecked == true)
					jointMask += 1;

				if(chkForearm.IsChecked == true)
					jointMask += 2;

				if(chkUpperArm.IsChecked == true)
					jointMask += 4;

				if(chkRotate.IsChecked == true)
					jointMask += 8;

				EnableArm = jointMask;


				// Only enabled joints are read from their boxes. The single & makes both boxes of
				// a joint be read even when the first fails, and ret &= keeps any earlier failure.
				if((EnableArm & 0x1) > 0)
					ret &= CommonGetIntVariableFromBox(cmbAngle_Claw, ref Angle_Claw) & CommonGetIntVariableFromBox(cmbRuntime_Claw, ref Runtime_Claw);

				if((EnableArm & 0x2) > 0)
					ret &= CommonGetIntVariableFromBox(cmbAngle_Forearm, ref Angle_Forearm) & CommonGetIntVariableFromBox(cmbRuntime_Forearm, ref Runtime_Forearm);

				if((EnableArm & 0x4) > 0)
					ret &= CommonGetIntVariableFromBox(cmbAngle_UpperArm, ref Angle_UpperArm) & CommonGetIntVariableFromBox(cmbRuntime_UpperArm, ref Runtime_UpperArm);

				if((EnableArm & 0x8) > 0)
					ret &= CommonGetIntVariableFromBox(cmbAngle_Rotate, ref Angle_RotatePlatform) & CommonGetIntVariableFromBox(cmbRuntime_Rotate, ref Runtime_RotatePlatform);

				// A disabled joint's fields keep their earlier values; the generators ignore them
				// by checking its bit.
				return ret;
			}

			return false;
		}

		public override void UpdateVariable()
		{
			// Angle boxes list only integer variables; runtime boxes add mConstList, so the
			// continue constant can be chosen only for runtime.
			gDataObj.FillVariableNameInComboBoxWithType(cmbAngle_Claw, DataTypeEnum.Integer);
			gDataObj.FillVariableNameInComboBoxWithType(cmbAngle_Forearm, DataTypeEnum.Integer);
			gDataObj.FillVariableNameInComboBoxWithType(cmbAngle_UpperArm, DataTypeEnum.Integer);
			gDataObj.FillVariableNameInComboBoxWithType(cmbAngle_Rotate, DataTypeEnum.Integer);

			CommonUpdateIntegerVariableWithConst(cmbRuntime_Claw, mConstList);
			CommonUpdateIntegerVariableWithConst(cmbRuntime_Forearm, mConstList);
			CommonUpdateIntegerVariableWithConst(cmbRuntime_UpperArm, mConstList);
			CommonUpdateIntegerVariableWithConst(cmbRuntime_Rotate, mConstList);
		}

		public override string GetZenveVo_ProcessName()
		{
			// Fixed routine name returned for this step.
			return "FM_RoboticArmRun";
		}

		public override string GetZenveVo_Init()
		{
			// With TaskID or ModuleID 0 the init is just an empty statement.
			if(TaskID == 0 || ModuleID == 0)
				return ";";

			// Disabled joints pass "0" for both angle and runtime.
			string angle_Claw = "0", angle_Forearm = "0", angle_UpperArm = "0", angle_Rotate = "0";
			string runTime_Claw = "0", runTime_Forearm = "0", runTime_UpperArm = "0", runTime_Rotate = "0";
		
			if((EnableArm & 0x1) > 0)
			{
				angle_Claw = Angle_Claw.GetCodeVariable_IntType(0);
				runTime_Claw = Runtime_Claw.GetCodeVariable_IntType(0);
			}
			if((EnableArm & 0x2) > 0)
			{
				angle_Forearm = Angle_Forearm.GetCodeVariable_IntType(0);
				runTime_Forearm = Runtime_Forearm.GetCodeVariable_IntType(0);
			}
			if((EnableArm & 0x4) > 0)
			{
				angle_UpperArm = Angle_UpperArm.GetCodeVariable_IntType(0);
				runTime_UpperArm = Runtime_UpperArm.GetCodeVariable_IntType(0);
			}
			if((EnableArm & 0x8) > 0)
			{
				angle_Rotate = Angle_RotatePlatform.GetCodeVariable_IntType(0);
				runTime_Rotate = Runtime_RotatePlatform.GetCodeVariable_IntType(0);
			}

			// ModuleID is used 1-based, so the array index is ModuleID - 1; ModuleID 3 with mask 5
			// starts the call as FM_RoboticArmInit(&gFCModule[2], 5, ...).
			return string.Format("FM_RoboticArmInit(&gFCModule[{0}], {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9});",
				ModuleID - 1,
				EnableArm,
				angle_Claw, runTime_Claw,
				angle_Forearm, runTime_Forearm,
				angle_UpperArm, runTime_UpperArm,
				angle_Rotate, runTime_Rotate);
		}

		public override byte[] GetDebugPlayCmd()
		{
			byte[] ret = null;
			System.IO.MemoryStream ms = null;
			int tmp = 0;

			// Returns null when validation fails.
			if(DoValidation())
			{
				ms = new System.IO.MemoryStream();
				// Layout: command byte, play type, version, mask, then three bytes per joint in
				// claw, forearm, upper arm, platform order, 16 bytes in all.
				ms.WriteByte(ArduinoProtocol.CMD_DEBUG_PLAY);
				ms.WriteByte(ArduinoProtocol.DBG_PLAY_ROBOTIC_ARM);
				ms.WriteByte((byte)ROBOTIC_ARM_VERSION);
				ms.WriteByte((byte)EnableArm);

				if((EnableArm & 0x1) > 0)
				{
					// The angle keeps only its low 8 bits; the runtime goes as two bytes, high
					// first, so 1000 (0x03E8) is sent as 0x03, 0xE8 and -1 as 0xFF, 0xFF.
					ms.WriteByte((byte)Angle_Claw.GetIntValue(0));
					tmp = Runtime_Claw.GetIntValue(0);

					ms.WriteByte((byte)(tmp >> 8));
					ms.WriteByte((byte)tmp);
				}
				else
				{
					// A disabled joint still fills its three-byte slot with zeros so later joints
					// stay at fixed offsets.
					ms.WriteByte(0);
					ms.WriteByte(0);
					ms.WriteByte(0);
				}

				if((EnableArm & 0x2) > 0)
				{
					ms.WriteByte((byte)Angle_Forearm.GetIntValue(0));
					tmp = Runtime_Forearm.GetIntValue(0);

					ms.WriteByte((byte)(tmp >> 8));
					ms.WriteByte((byte)tmp);
				}
				else
				{
					ms.WriteByte(0);
					ms.WriteByte(0);
					ms.WriteByte(0);
				}
				if((EnableArm & 0x4) > 0)
				{
					ms.WriteByte((byte)Angle_UpperArm.GetIntValue(0));
					tmp = Runtime_UpperArm.GetIntValue(0);

					ms.WriteByte((byte)(tmp >> 8));
					ms.WriteByte((byte)tmp);
				}
				else
				{
					ms.WriteByte(0);
					ms.WriteByte(0);
					ms.WriteByte(0);
				}
				if((EnableArm & 0x8) > 0)
				{
					ms.WriteByte((byte)Angle_RotatePlatform.GetIntValue(0));
					tmp = Runtime_RotatePlatform.GetIntValue(0);

					ms.WriteByte((byte)(tmp >> 8));
					ms.WriteByte((byte)tmp);
				}
				else
				{
					ms.WriteByte(0);
					ms.WriteByte(0);
					ms.WriteByte(0);
				}

				ret = ms.ToArray();
			}

			return ret;
		}

		public override System.Windows.Documents.Paragraph GetZenveVo_Source()
		{
			System.Windows.Documents.Paragraph para = new System.Windows.Documents.Paragraph();

			// On failed validation the paragraph holds only an error comment.
			if(DoValidation() == false)
			{
				AddSource_Comment(para, "//Setting Error!");
				return para;
			}

			if((EnableArm & 0x1) > 0)
			{
				AddSource_Comment(para, "//Enable Claw");
				// Only the angle is written for each enabled joint; runtime values do not appear
				// in this source text.
				AddSource_SetServo(para, "servoClawID", Angle_Claw.GetCodeVariable_IntType(0, true));
			}
			if((EnableArm & 0x2) > 0)
			{
				AddSource_Comment(para, "//Enable Forearm");
				AddSource_SetServo(para, "servoForearmID", Angle_Forearm.GetCodeVariable_IntType(0, true));
			}
			if((EnableArm & 0x4) > 0)
			{
				AddSource_Comment(para, "//Enable Upper Arm");
				AddSource_SetServo(para, "servoUpperArmID", Angle_UpperArm.GetCodeVariable_IntType(0, true));
			}
			if((EnableArm & 0x8) > 0)
			{
				AddSource_Comment(para, "//Enable Rotating Platform");
				AddSource_SetServo(para, "servoRotatePlatformID", Angle_RotatePlatform.GetCodeVariable_IntType(0, true));
			}

			return para;
		}


		public override System.Windows.Documents.Paragraph GetZenveVo_PythonSource()
		{
			// The Python text is the C-style source passed through the base helper that strips
			// semicolons.
			return AddPythonSource_RemoveSemicolon(GetZenveVo_Source());
		}
	}
}
