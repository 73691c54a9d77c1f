/*
 * Hosts one program canvas: a CodeBlockView inside a ScrollViewer, zoomed through a
 * ScaleTransform, with a MainWindowViewModel holding the nodes and the current LogicBoxManager.
 * Mouse and key events from the canvas are forwarded to the view model, while selection and custom
 * module events are raised again with this control as sender. New boxes go through
 * LinkNewLogicBox, which ties each view to a fresh LogicBoxData, a node and the manager in one
 * step. Scrolling, node drags and deletions refresh the shared preview window. Zoom changes are
 * written to the shared data object, from which UpdateScaleAgain reapplies them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ArduinoVP.CodeBlock;
using ArduinoVP.CodeBlock.LogicBox;
using ArduinoVP.CodeBlock.View;
using ArduinoVP.Events;

namespace ArduinoVP
{
    /// <summary>
    /// The content of a program tab: the canvas of one LogicBoxManager, through its
    /// MainWindowViewModel, in a scroll viewer that zooms.
    /// </summary>
    public class ProgramSpaceView : UserControl
    {
        public event EventHandler<LBManagerEventArgs> EditModuleEvent;
        public event EventHandler<LBManagerEventArgs> ChangeModuleInfoEvent;
        public event EventHandler<LBManagerEventArgs> RemoveModuleEvent;
        public event EventHandler<RatioEventArgs> ProgramAreaPositionChangedEvent;
        public event EventHandler<LBViewEventArgs> LBViewSelectionChanged;

        /// <summary>
        /// UpdateScale clamps every requested zoom into this range, so 3.0 becomes 2.0 and 0.1
        /// becomes 0.4.
        /// </summary>
        private static readonly double MIN_SCALE = 0.4;
        private static readonly double MAX_SCALE = 2.0;

        /// <summary>
        /// Shared object that supplies the work area brush, the preview window, the current zoom,
        /// box creation by type and user code registration.
        /// </summary>
        private CommonDataObj gDataObj = CommonDataObj.GetInstance();
        private readonly MainWindowViewModel mViewModel = new MainWindowViewModel();
        private readonly CodeBlockView mCodeBlockView = new CodeBlockView();
        private readonly ScrollViewer mScrollViewer = new ScrollViewer();
        /// <summary>
        /// The same transform is the canvas LayoutTransform, so changing ScaleX and ScaleY resizes
        /// the laid-out canvas and therefore the scroll extent.
        /// </summary>
        private readonly ScaleTransform mScale = new ScaleTransform(1, 1);

        public ProgramSpaceView()
        {
            // The canvas size is fixed from the view model rather than from its content, so the
            // scroll extent is that size times the zoom.
            mCodeBlockView.Width = mViewModel.ContentWidth;
            mCodeBlockView.Height = mViewModel.ContentHeight;
            mCodeBlockView.LayoutTransform = mScale;
            mCodeBlockView.Focusable = true;
            mCodeBlockView.CodeBlock = mViewModel.CodeBlock;
            // The connection created here starts at the dragged connector's hotspot and is handed
            // back to the canvas through e.Connection.
            mCodeBlockView.ConnectionDragStarted += (s, e) => e.Connection = mViewModel.ConnectionDragStarted(e.ConnectorDraggedOut, e.ConnectorDraggedOut.Hotspot);
            mCodeBlockView.ConnectionDragging += (s, e) => mViewModel.ConnectionDragging(e.DragPoint, e.Connection);
            mCodeBlockView.QueryConnectionFeedback += CodeBlockView_QueryConnectionFeedback;
            mCodeBlockView.ConnectionDragCompleted += (s, e) => mViewModel.ConnectionDragCompleted(e.Connection, e.ConnectorDraggedOut, e.ConnectorDraggedOver);
            // Only the end of a node drag takes a fresh snapshot; the moves during the drag do not
            // redraw the preview picture.
            mCodeBlockView.NodeDragCompleted += (s, e) => UpdatePreviewInfo(true);
            // The canvas's argument object is passed on unchanged, with this control as sender.
            mCodeBlockView.SelectionChanged += (s, e) =>
            {
                if (LBViewSelectionChanged != null)
                {
                    LBViewSelectionChanged(this, e);
                }
            };
            // Focusable is set above so the canvas can receive key presses such as Delete.
            mCodeBlockView.KeyDown += CodeBlockView_KeyDown;

            mScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            mScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            mScrollViewer.Background = gDataObj.Brush_ProgWorkArea;
            mScrollViewer.Content = mCodeBlockView;
            // ScrollChanged also fires when zooming changes the extent or viewport, so zooming
            // updates the preview and the reported position too.
            mScrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            Content = mScrollViewer;
        }

        /// <summary>
        /// The view model decides whether the dragged-out connector may end on the one under the
        /// mouse; both results are copied into the event arguments for the canvas.
        /// </summary>
        private void CodeBlockView_QueryConnectionFeedback(object sender, QueryConnectionFeedbackEventArgs e)
        {
            object indicator;
            bool ok;
            mViewModel.QueryConnnectionFeedback(e.ConnectorDraggedOut, e.DraggedOverConnector, out indicator, out ok);
            e.FeedbackIndicator = indicator;
            e.ConnectionOk = ok;
        }

        private void CodeBlockView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // A fresh snapshot follows so the deleted nodes also vanish from the preview
                // picture.
                mViewModel.DeleteSelectedNodes();
                UpdatePreviewInfo(true);
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Scrolling does not change the canvas image, so only the visible region is refreshed,
            // without a snapshot.
            UpdatePreviewInfo(false);
            // Offsets become fractions of the extent: offset 1000 of extent 4000 gives 0.25. The
            // extent check avoids dividing by zero before layout.
            if (ProgramAreaPositionChangedEvent != null && mScrollViewer.ExtentWidth > 0 && mScrollViewer.ExtentHeight > 0)
            {
                ProgramAreaPositionChangedEvent(this, new RatioEventArgs(mScrollViewer.HorizontalOffset / mScrollViewer.ExtentWidth, mScrollViewer.VerticalOffset / mScrollViewer.ExtentHeight));
            }
        }

        /// <summary>
        /// Shows a manager: its stored boxes and connections, or a new Start block when it is
        /// empty.
        /// </summary>
        public void SetLogicBoxManager(LogicBoxManager lbMgr)
        {
            // Set first, because LinkNewLogicBox reads the manager back from mViewModel.
            mViewModel.LBManager = lbMgr;
            if (lbMgr.IsEmpty())
            {
                LBView_Start start = new LBView_Start();
                // An empty manager gets a Start block at (40, 40), which takes the manager's
                // IsModule flag, is saved, and is registered as the program start.
                LinkNewLogicBox(start, LogicBoxType.L_PROGRAM_START, new Point(40, 40));
                start.SetModuleFlag(lbMgr.IsModule);
                start.SaveData();
                lbMgr.SetProgramStart(start.LinkLogicBox);
            }
            else
            {
                // A manager that already holds boxes rebuilds them onto this view and view model.
                lbMgr.RestoreLogicBox(mViewModel, this);
            }
        }

        public LogicBoxManager GetLogicBoxManager()
        {
            return mViewModel.LBManager;
        }

        /// <summary>
        /// Places a new logic box of a type at the top left of the visible area; a custom module
        /// box places the module lbMgr (or a new module, when lbMgr is null).
        /// </summary>
        public LBViewBase CommonCreateLogicBoxView(LogicBoxType type, LogicBoxManager lbMgr)
        {
            // When the factory has no view for the type, null is returned and nothing is added to
            // the canvas or the manager.
            LBViewBase lbView = gDataObj.CreateLogicBoxByType(type);
            if (lbView == null)
            {
                return null;
            }
            LBView_CustomModule module = lbView as LBView_CustomModule;
            if (module != null)
            {
                // The module box is hooked up so its edit and info requests reach this control's
                // events.
                module.SetLinkLogicBoxManager(lbMgr);
                AddEventHandleCustomModule(module);
            }
            // Dividing by the zoom turns the scroll offset into canvas coordinates: at zoom 2.0
            // and offset 400, the box lands at 200 + 60 = 260.
            double scale = mScale.ScaleX;
            LinkNewLogicBox(lbView, type, new Point(mScrollViewer.HorizontalOffset / scale + 60, mScrollViewer.VerticalOffset / scale + 60));
            // Lets the new box's clone request make copies through LbView_CloneEvent.
            viewAddCloneEvent(lbView);
            return lbView;
        }

        /// <summary>
        /// Order matters: the view gets its manager and data before CreateNode is called with it,
        /// and only then are the data and view added to the manager.
        /// </summary>
        private void LinkNewLogicBox(LBViewBase lbView, LogicBoxType type, Point location)
        {
            LogicBoxManager lbMgr = mViewModel.LBManager;
            LogicBoxData data = new LogicBoxData();
            data.LogicType = type;
            data.X = location.X;
            data.Y = location.Y;
            lbView.SetLogicBoxManager(lbMgr);
            lbView.LinkLogicBox = data;
            mViewModel.CreateNode(location, lbView);
            lbMgr.AddLogicBox(data);
            lbMgr.AddLogicBoxView(lbView);
        }

        public void viewAddCloneEvent(LBViewBase lbView)
        {
            lbView.CloneEvent += LbView_CloneEvent;
        }

        /// <summary>
        /// A copy of a box: same type and settings, beside it.
        /// </summary>
        private void LbView_CloneEvent(object sender, EventArgs e)
        {
            LBViewBase source = (LBViewBase)sender;
            // The source is saved first so its data holds its current settings before they are
            // copied; when saving fails, no copy is made.
            if (!source.SaveData())
            {
                return;
            }
            LBView_CustomModule module = source as LBView_CustomModule;
            // A copy of a module box points at the same module manager as its source.
            LBViewBase copy = CommonCreateLogicBoxView(source.getLogicBoxType(), module == null ? null : module.GetLinkLogicBoxManager());
            if (copy != null)
            {
                source.LinkLogicBox.CopyDataListTo(copy.LinkLogicBox);
                LBView_UserCoding userCode = copy as LBView_UserCoding;
                if (userCode != null)
                {
                    // The copy keeps the function name that it was made with.
                    copy.LinkLogicBox.SetDataString(LBView_UserCoding.KEY_USERCODE_NAME, userCode.UserCodeName);
                    gDataObj.AddLBUserCode(userCode);
                }
                // The copy sits 30 units right of and below the source in canvas coordinates,
                // replacing the position CommonCreateLogicBoxView gave it.
                copy.LinkNodeViewModel.X = source.LinkNodeViewModel.X + 30;
                copy.LinkNodeViewModel.Y = source.LinkNodeViewModel.Y + 30;
                copy.InitData(true);
                copy.SaveData();
            }
        }

        public void AddEventHandleCustomModule(LBView_CustomModule module)
        {
            // Raised again with this control as sender and the module's own arguments.
            module.EditModuleEvent += (s, e) =>
            {
                if (EditModuleEvent != null)
                {
                    EditModuleEvent(this, e);
                }
            };
            module.ChangeModuleInfoEvent += CustomModule_ChangeModuleInfoEvent;
        }

        private void CustomModule_ChangeModuleInfoEvent(object sender, LBManagerEventArgs e)
        {
            // The dialog opens with the manager's current name and description and is owned by
            // this control's window.
            EditModuleInfoForm form = new EditModuleInfoForm();
            form.ModuleName = e.mLBManager.DisplayName;
            form.ModuleDescription = e.mLBManager.Description;
            form.Owner = Window.GetWindow(this);
            // OK stores the new name and description and notifies listeners; a close without OK
            // while IsDelete is set asks listeners to remove the module; any other close changes
            // nothing.
            if (form.ShowDialog() == true)
            {
                e.mLBManager.SetModuleInfo(form.ModuleName, form.ModuleDescription);
                if (ChangeModuleInfoEvent != null)
                {
                    ChangeModuleInfoEvent(this, e);
                }
            }
            else if (form.IsDelete && RemoveModuleEvent != null)
            {
                RemoveModuleEvent(this, e);
            }
        }

        /// <summary>
        /// Takes every box that places the module off this canvas.
        /// </summary>
        public void RemoveCustomModule(LogicBoxManager lbMgr)
        {
            // The loop runs over an array snapshot because DeleteNode changes the Nodes
            // collection.
            foreach (NodeViewModel node in mViewModel.CodeBlock.Nodes.ToArray())
            {
                LBView_CustomModule module = node.LogicBoxView as LBView_CustomModule;
                // Boxes are matched by reference to the same manager object.
                if (module != null && module.GetLinkLogicBoxManager() == lbMgr)
                {
                    mViewModel.DeleteNode(node);
                }
            }
        }

        #region ### 縮放與捲動 ###
        /// <summary>
        /// Zoom factor of this tab; only UpdateScale writes the transform, and it sets X and Y to
        /// the same value.
        /// </summary>
        public double BrivetorScale
        {
            get { return mScale.ScaleX; }
        }

        public void UpdateScale(double scale)
        {
            scale = Math.Max(MIN_SCALE, Math.Min(MAX_SCALE, scale));
            mScale.ScaleX = scale;
            mScale.ScaleY = scale;
            // The clamped zoom also goes to the view model and to the shared data object, which is
            // where UpdateScaleAgain reads it back.
            mViewModel.ContentScale = scale;
            gDataObj.CurrentBrivetorScale = scale;
        }

        /// <summary>
        /// Applies the program's current zoom to this tab.
        /// </summary>
        public void UpdateScaleAgain()
        {
            UpdateScale(gDataObj.CurrentBrivetorScale);
        }

        public void MoveScrollView(double ratioX, double ratioY)
        {
            // Inverse of the ratios sent from ScrollViewer_ScrollChanged: 0.25 of a 4000 extent
            // scrolls to offset 1000.
            mScrollViewer.ScrollToHorizontalOffset(ratioX * mScrollViewer.ExtentWidth);
            mScrollViewer.ScrollToVerticalOffset(ratioY * mScrollViewer.ExtentHeight);
        }

        /// <summary>
        /// Tells the preview window what part of the canvas is visible, and with isSnapshot a new
        /// picture of the canvas.
        /// </summary>
        public void UpdatePreviewInfo(bool isSnapshot)
        {
            PreviewFloatForm preview = gDataObj.BrivetorProgramPreviewForm;
            // Nothing is sent without a preview window or before the canvas has an extent.
            if (preview == null || mScrollViewer.ExtentWidth <= 0)
            {
                return;
            }
            if (isSnapshot && mCodeBlockView.ActualWidth > 0)
            {
                // The bitmap is one eighth of the canvas size in pixels, and 12 dpi is 96 divided
                // by 8, so the canvas renders shrunk by the same factor and fits; a 4000 by 3000
                // canvas gives 500 by 375.
                RenderTargetBitmap bmp = new RenderTargetBitmap((int)(mCodeBlockView.ActualWidth / 8), (int)(mCodeBlockView.ActualHeight / 8), 12, 12, PixelFormats.Pbgra32);
                bmp.Render(mCodeBlockView);
                preview.SetSnapshot(new ImageBrush(bmp));
            }
            // Sent with or without a snapshot, so the visible region is refreshed on every call
            // that passes the checks above.
            preview.SetPreviewInfo(mScrollViewer.ExtentWidth, mScrollViewer.ExtentHeight, mScrollViewer.ViewportWidth, mScrollViewer.ViewportHeight,
                mScrollViewer.HorizontalOffset, mScrollViewer.VerticalOffset);
        }
        #endregion
    }
}
