/*
 * Builds and walks a linked graph of logic boxes. SetLogicBox attaches a linker to a box, numbers
 * the box's view from the static GlobalModuleID counter, stamps it with the task ID, then follows
 * each output connector, creating and recursing into a linker for any child box that lacks one. A
 * box reached by several paths therefore shares one linker. Outputs are filed by connector type
 * into DoNext, DoTrue, DoFalse, or DoCasesList for switch boxes, and multi-process boxes also link
 * the boxes in their job list. CollectChildLinkerAndBox later walks these links depth-first,
 * gathering distinct linkers and boxes and tagging each box with a task index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ArduinoVP.CodeBlock.LogicBox
{
    public class LogicBoxLinker
    {
        private static CommonDataObj gDataObj = CommonDataObj.GetInstance();

        /// <summary>
        /// Static, so numbering is shared by every linker and graph; this class only increments it.
        /// </summary>
        public static int GlobalModuleID = 0; //利用全域的 ID 來為 Module 做編號


        //002 [new] support Task feature
        public LogicBoxManager LBManager { get; set; }

        public LogicBoxLinker Parent { get; set; }
        public LogicBoxLinker DoNext { get; set; }                    //for DO_NEXT
        public LogicBoxLinker DoTrue { get; set; }                    //for DO_TRUE or DO_REPEAT
        public LogicBoxLinker DoFalse { get; set; }                   //for DO_FALSE
        /// <summary>
        /// One entry per TRUE output of a switch box, in the order of box.Outputs.
        /// </summary>
        public List<LogicBoxLinker> DoCasesList;                        //for DO_CASES

        public LogicBoxData LogicBox { get; set; }
        public int TaskID { get; set; }

        //[new] : base on LBManager to IsModule
        public bool IsCustomModule { get; set; }

        public LogicBoxLinker(LogicBoxManager lbMgr)
        {
            this.DoCasesList = new List<LogicBoxLinker>();
            this.LBManager = lbMgr;
            // Copied once at construction; later changes to the manager's IsModule are not
            // reflected.
            this.IsCustomModule = lbMgr.IsModule;
        }

        public void SetLogicBox(LogicBoxLinker parent, LogicBoxData box)
        {
            this.LogicBox = box;
            this.Parent = parent;
            // Links are cleared before rebuilding so a reused linker does not keep old children.
            this.DoNext = null;
            this.DoTrue = null;
            this.DoFalse = null;

            if (box != null)
            {
                // 001 [module code design] : base on global serial ID
                if (box.LogicBoxView != null)
                {
                    // Pre-increment means the first numbered view gets 1; each call on a box with
                    // a view takes a new number.
                    GlobalModuleID++;
                    box.LogicBoxView.ModuleID = GlobalModuleID;

                    // 002 [modify] support Task feature
                    box.LogicBoxView.TaskID = this.TaskID;



                    if (box.LogicType == LogicBoxType.M_MULTI_PROC)
                    {
                        LBView_MultiProc lbv = box.LogicBoxView as LBView_MultiProc;
                        if (lbv != null)
                        {
                            foreach (LogicBoxData childbox in lbv.mJobList)
                            {
                                if (childbox != null)
                                {
                                    // 002 [Add] support Task
                                    LogicBoxLinker childLinker = new LogicBoxLinker(this.LBManager);
                                    childLinker.TaskID = this.TaskID;

                                    // A job box that already has a linker is left as is and the
                                    // new childLinker is dropped; this also stops recursion on
                                    // cycles.
                                    if (childbox.Linker == null)
                                    {
                                        childbox.Linker = childLinker;
                                        childLinker.SetLogicBox(this, childbox);
                                    }                                
                                }
                            }
                        }
                    }                    
                }

				foreach (ConnectorDataObj output in box.Outputs) {
					LogicBoxLinker linker = new LogicBoxLinker(LBManager);
					linker.TaskID = TaskID;

					// Outputs with no connected box are skipped.
					LogicBoxData child = LBManager.GetCommonLogicBox(output);
					if (child != null) {
						// Only an unlinked child is linked and recursed into; an already linked
						// child's linker is reused, so loops and shared targets end at one linker.
						if (child.Linker == null) {
							child.Linker = linker;
							linker.SetLogicBox(this, child);

						} else
							linker = child.Linker;

						//Pay attention here for change code
						//nextBox or trueBox or falseBox

						switch (output.Type) {
						// Each NEXT, non-switch TRUE or FALSE output overwrites the previous one,
						// so the last of each kind wins; other connector types are ignored.
						case ConnectorDataType.NEXT:

							this.DoNext = linker;
							break;
						case ConnectorDataType.TRUE:

						//for Switch
							if (box.LogicType == LogicBoxType.L_SWITCH)
								DoCasesList.Add (linker);
							else
								DoTrue = linker;
							break;

						case ConnectorDataType.FALSE:

							DoFalse = linker;
							break;
						}
					}
				}
                
            }
        }

        #region 收集連接線上的所有物件, 找出所有的傳回來

        // 002 [mod] support Task feature
        public void CollectChildLinkerAndBox(
            int brivetorTaskIx,
            List<LogicBoxLinker> linkerList, List<LogicBoxData> boxList)
        {   
            //prevent dupe
            if (this.LogicBox != null)
            {
                // Each box is added and tagged with brivetorTaskIx only once. A box that is reached
                // again keeps the task index from its first visit.
                if (!boxList.Contains(this.LogicBox))
                {
                    this.LogicBox.BrivetorTaskIx = brivetorTaskIx;

                    boxList.Add(this.LogicBox);

                    // Job-list boxes are not held in DoNext, DoTrue, DoFalse or DoCasesList, so
                    // they are reached only through this branch.
                    if (this.LogicBox.LogicType == LogicBoxType.M_MULTI_PROC)
                    {
                        LBView_MultiProc lbv = this.LogicBox.LogicBoxView as LBView_MultiProc;
                        if (lbv != null)
                        {
                            foreach (LogicBoxData jobBox in lbv.mJobList)
                            {
                                if (jobBox != null && jobBox.Linker != null)
                                {
                                    //啟動 All-Connection 
                                    jobBox.Linker.CollectChildLinkerAndBox(brivetorTaskIx, linkerList, boxList);
                                }
                            }
                        }
                    }

                }
            }
            
            //過濾重複以及惡性循環
            if (DoNext != null && !linkerList.Contains(DoNext))
            {
                // Listing before recursing stops cycles: starting at A with A.DoNext = B and
                // B.DoNext = A, B is listed and walked, then A is listed and walked, and A finds B
                // already listed and stops.
                linkerList.Add(DoNext);
                DoNext.CollectChildLinkerAndBox(brivetorTaskIx, linkerList, boxList);
            }

            //過濾重複以及惡性循環
            if (DoTrue != null && !linkerList.Contains(DoTrue))
            {
                linkerList.Add(DoTrue);
                DoTrue.CollectChildLinkerAndBox(brivetorTaskIx, linkerList, boxList);
            }

            //過濾重複以及惡性循環
            if (DoFalse != null && !linkerList.Contains(DoFalse))
            {
                linkerList.Add(DoFalse);
                DoFalse.CollectChildLinkerAndBox(brivetorTaskIx, linkerList, boxList);
            }

            //  +=+=+ DoCasesList +=+=+
            if (DoCasesList != null && DoCasesList.Count > 0)
            {
                // Cases are visited in list order, each only if not already listed by an earlier
                // path.
                foreach (LogicBoxLinker caseLinker in DoCasesList)
                {
					if (!linkerList.Contains (caseLinker)) {
						linkerList.Add (caseLinker);
						caseLinker.CollectChildLinkerAndBox (brivetorTaskIx, linkerList, boxList);
					}
                }
            }
        }
		#endregion

    }
}
