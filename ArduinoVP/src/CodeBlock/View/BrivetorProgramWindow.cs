/*
 * Hosts one ProgramSpaceView per LogicBoxManager, each inside its own tab of a single TabControl
 * that fills the window's content area. Tabs are created either by AddProgramTab, which appends
 * without selecting, or by AddProgramSpace, which reuses an existing tab for the same manager and
 * selects it. Events raised by each view are relayed through this window's public events. Removal,
 * whether started by a view or by the manager itself, goes through RemoveModuleHandler. Scrolling,
 * scaling and preview calls act only on the currently selected tab, and shared data comes from the
 * static CommonDataObj singleton.
 */
namespace ArduinoVP.CodeBlock.View {
    using ArduinoVP.Events;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class BrivetorProgramWindow : BrivetorWindow {
        /// <summary>
        /// The only child of the window; each tab's Content is a ProgramSpaceView, and the lookups
        /// below find views by walking these tabs.
        /// </summary>
        private TabControl mTabCtrl;
        
        public BrivetorProgramWindow() {
            this.InitializeComponent();
            this.Background = gDataObj.Brush_ProgArea_Dark;
            this.mTabCtrl = new TabControl();
            this.mTabCtrl.Style = this.Resources["tabProgramCtrl"] as Style;
            this.mTabCtrl.SelectionChanged += MTabCtrl_SelectionChanged;
            this.SetContent(this.mTabCtrl);
            this.Loaded += BrivetorProgramWindow_Loaded;
        }

        public event EventHandler<LBManagerEventArgs> RemoveCustomModuleEvent;
        public event EventHandler<LBManagerEventArgs> EditCustomModuleEvent;
        public event EventHandler<RatioEventArgs> ProgramAreaPositionChangedEvent;
        public event EventHandler<LBViewEventArgs> LBViewSelectioinChanged;

        private void MTabCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // SelectionChanged is a routed event, so selectors inside the tab content would also
            // reach this handler; the Source check limits the update to TabControl changes. The
            // update is queued at ContextIdle so that it runs after pending layout and render work
            // for the newly shown tab.
            if (e.Source is TabControl) {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    UpdatePreviewScaleAndInfo();
                }), System.Windows.Threading.DispatcherPriority.ContextIdle);
            }
        }

        /// <summary>
        /// The scale is pushed to the preview form before the preview is refreshed with true;
        /// nothing happens when no tab is selected.
        /// </summary>
        private void UpdatePreviewScaleAndInfo() {
            ProgramSpaceView psView = this.GetSelectedProgramSpace();
            if (psView != null) {
                this.SetPreviewScaleValue(psView);
                psView.UpdatePreviewInfo(true);
            }
        }

        /// <summary>
        /// The ratios are forwarded unchanged to the selected view; with no selection the call does
        /// nothing.
        /// </summary>
        public void MoveScrollView(double ratioX, double ratioY) {
            ProgramSpaceView psView = this.GetSelectedProgramSpace();
            if (psView != null)
                psView.MoveScrollView(ratioX, ratioY);
        }


        public void UpdateScale(double ratio) {
            ProgramSpaceView psView = this.GetSelectedProgramSpace();
            if (psView != null) {
                psView.UpdateScale(ratio);
            }
        }

        private void BrivetorProgramWindow_Loaded(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Unlike AddProgramSpace, this does not look for an existing tab or change the selection,
        /// so calling it twice for one manager gives two tabs and attaches the handlers twice. The
        /// preview update is queued at ContextIdle rather than run immediately.
        /// </summary>
        public void AddProgramTab(LogicBoxManager lbMgr) {
            TabItem item = new TabItem();

            // These subscriptions let a rename refresh the tab header and let the manager's own
            // remove request reach RemoveModuleHandler.
            lbMgr.ModuleInfoChanged += LbMgr_ModuleInfoChanged;
            lbMgr.ModuleRemoveEvent += LbMgr_ModuleRemoveEvent;

            item.Header = lbMgr.DisplayName;
            ProgramSpaceView psView = new ProgramSpaceView();
            psView.EditModuleEvent += PsView_EditModuleEvent;
            psView.ChangeModuleInfoEvent += PsView_ChangeModuleInfoEvent;
            psView.RemoveModuleEvent += PsView_RemoveModuleEvent;
            psView.ProgramAreaPositionChangedEvent += PsView_ProgramAreaPositionChangedEvent;
            psView.LBViewSelectionChanged += PsView_LBViewSelectionChanged;
            psView.SetLogicBoxManager(lbMgr);
            item.Content = psView;
            item.Foreground = new SolidColorBrush(Color.FromRgb(48, 48, 48));
            item.Style = this.Resources["tabProgramItem"] as Style;
            this.mTabCtrl.Items.Add(item);
            this.Dispatcher.BeginInvoke(new Action(() => {
                psView.UpdatePreviewInfo(false);
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);

        }

        /// <summary>
        /// The original sender, the view, is passed on unchanged rather than replaced by this
        /// window.
        /// </summary>
        private void PsView_LBViewSelectionChanged(object sender, LBViewEventArgs e) {
            if (this.LBViewSelectioinChanged != null) {
                this.LBViewSelectioinChanged.Invoke(sender, e);
            }
        }

        /// <summary>
        /// A removal started from a view takes the same path as one started by the manager.
        /// </summary>
        private void PsView_RemoveModuleEvent(object sender, LBManagerEventArgs e) {
            this.RemoveModuleHandler(e.mLBManager);
        }

        /// <summary>
        /// The view's ChangeModuleInfoEvent is relayed outward as EditCustomModuleEvent, whereas
        /// its EditModuleEvent opens or selects a tab instead.
        /// </summary>
        private void PsView_ChangeModuleInfoEvent(object sender, LBManagerEventArgs e) {
            if (this.EditCustomModuleEvent != null) {
                this.EditCustomModuleEvent.Invoke(sender, e);
            }
        }

        private void PsView_ProgramAreaPositionChangedEvent(object sender, RatioEventArgs e) {
            if (this.ProgramAreaPositionChangedEvent != null)
                this.ProgramAreaPositionChangedEvent.Invoke(sender, e);
        }

        /// <summary>
        /// Out-of-range indexes are clamped: with 3 tabs, -1 selects 0 and 5 selects 2. With no
        /// tabs the call does nothing.
        /// </summary>
        public void SetSelectedProgramTab(int ix) {
            if (this.mTabCtrl == null || this.mTabCtrl.Items.Count == 0)
                return;

            if (ix < 0)
                this.mTabCtrl.SelectedIndex = 0;
            else if (ix >= this.mTabCtrl.Items.Count)
                this.mTabCtrl.SelectedIndex = this.mTabCtrl.Items.Count - 1;
            else
                this.mTabCtrl.SelectedIndex = ix;
        }

        /// <summary>
        /// A linear scan that compares each view's manager with == and returns the first matching
        /// tab index, or -1 when no tab matches.
        /// </summary>
        private int FindProgramSpaceIndex(LogicBoxManager lbMgr) {
            int ret = -1;
            for (int ix = 0; ix < this.mTabCtrl.Items.Count; ix++) {
                TabItem item = this.mTabCtrl.Items[ix] as TabItem;
                if (item != null) {
                    ProgramSpaceView psView = item.Content as ProgramSpaceView;
                    if (psView != null) {
                        if (psView.GetLogicBoxManager() == lbMgr) {
                            ret = ix;
                            break;
                        }
                    }
                }
            }
            return ret;
        }

        private void PsView_EditModuleEvent(object sender, LBManagerEventArgs e) {
            this.AddProgramSpace(e.mLBManager);
        }

        /// <summary>
        /// 刪除邏輯方塊的管理員
        /// </summary>
        /// <param name="lbMgr">要刪除的邏輯方塊管理員</param>
        private void RemoveModuleHandler(LogicBoxManager lbMgr) {
            // The order matters: listeners are told first, while the tab still exists; then the
            // tab is removed; then every remaining view drops the module; and only then is its
            // shared data removed.
            if (lbMgr == null)
                return;
            if (this.RemoveCustomModuleEvent != null)
                this.RemoveCustomModuleEvent.Invoke(this, new LBManagerEventArgs(lbMgr));

            int ix = this.FindProgramSpaceIndex(lbMgr);
            if (ix >= 0)
                this.mTabCtrl.Items.RemoveAt(ix);

            for (int j = 0; j < mTabCtrl.Items.Count; j++) {
                TabItem item = mTabCtrl.Items[j] as TabItem;
                if (item != null) {
                    ProgramSpaceView psView = item.Content as ProgramSpaceView;
                    if (psView != null) {
                        psView.RemoveCustomModule(lbMgr);
                    }
                }
            }
            gDataObj.RemoveCustomModuleData(lbMgr);
        }

        /// <summary>
        /// A sender that is not a LogicBoxManager becomes null, so RemoveModuleHandler returns
        /// without doing anything.
        /// </summary>
        private void LbMgr_ModuleRemoveEvent(object sender, EventArgs e) {
            this.RemoveModuleHandler(sender as LogicBoxManager);
        }

        private void LbMgr_ModuleInfoChanged(object sender, EventArgs e) {
            LogicBoxManager changeLBMgr = sender as LogicBoxManager;
            if (changeLBMgr != null) {
                int ix = this.FindProgramSpaceIndex(changeLBMgr);
                if (ix >= 0) {
                    (mTabCtrl.Items[ix] as TabItem).Header = changeLBMgr.DisplayName;
                }
            }

            // This is raised even when the cast failed, in which case the arguments carry a null
            // manager.
            if (this.EditCustomModuleEvent != null) {
                this.EditCustomModuleEvent.Invoke(sender, new LBManagerEventArgs(changeLBMgr));
            }
        }

        /// <summary>
        /// 刪除所有的Module
        /// </summary>
        public void Reset() {
            // Only the tabs are cleared; the handlers attached to each manager stay attached, and
            // the shared module data is left untouched.
            this.mTabCtrl.Items.Clear();
        }

        /// <summary>
        /// 更新預覽視窗的內容
        /// </summary>
        public void UpdatePreview() {
            ProgramSpaceView psView = this.GetSelectedProgramSpace();
            if (psView != null) {
                psView.UpdatePreviewInfo(true);
            }
        }

        /// <summary>
        /// Works as an open-or-focus call: a null manager is ignored, a known manager selects its
        /// existing tab, and an unknown one gets a new tab.
        /// </summary>
        public void AddProgramSpace(LogicBoxManager lbMgr) {
            if (lbMgr == null)
                return;

            int ix = this.FindProgramSpaceIndex(lbMgr);
            if (ix < 0) {
                TabItem item = new TabItem();
                item.Header = lbMgr.DisplayName;
                ProgramSpaceView psView = new ProgramSpaceView();
                psView.EditModuleEvent += PsView_EditModuleEvent;
                psView.ChangeModuleInfoEvent += PsView_ChangeModuleInfoEvent;
                psView.RemoveModuleEvent += PsView_RemoveModuleEvent;
                psView.ProgramAreaPositionChangedEvent += PsView_ProgramAreaPositionChangedEvent;
                psView.LBViewSelectionChanged += PsView_LBViewSelectionChanged;
                psView.SetLogicBoxManager(lbMgr);
                item.Content = psView;
                item.Foreground = new SolidColorBrush(Color.FromRgb(48, 48, 48));
                item.Style = this.Resources["tabProgramItem"] as Style;
                this.mTabCtrl.Items.Add(item);
                // Selecting the new tab also fires SelectionChanged, which queues another scale
                // and preview update in addition to the immediate calls below.
                this.mTabCtrl.SelectedIndex = this.mTabCtrl.Items.Count - 1;
                lbMgr.ModuleInfoChanged += LbMgr_ModuleInfoChanged;
                lbMgr.ModuleRemoveEvent += LbMgr_ModuleRemoveEvent;

                psView.UpdateScaleAgain();
                psView.UpdatePreviewInfo(false);
            } else {
                TabItem tabItem = this.mTabCtrl.Items[ix] as TabItem;
                if (tabItem != null) {
                    tabItem.Header = lbMgr.DisplayName;
                }
                this.mTabCtrl.SelectedIndex = ix;
            }
        }

        private void SetPreviewScaleValue(ProgramSpaceView psView) {
            // The scale is recomputed first, so the preview form receives the current BrivetorScale.
            psView.UpdateScaleAgain();
            // The preview form may not exist yet; when it is missing, only the view's own scale is
            // recomputed.
            if (gDataObj.BrivetorProgramPreviewForm != null)
                gDataObj.BrivetorProgramPreviewForm.SetScaleValue(psView.BrivetorScale);
        }

        /// <summary>
        /// Returns null when nothing is selected, or when the selected item is not a TabItem
        /// holding a ProgramSpaceView.
        /// </summary>
        public ProgramSpaceView GetSelectedProgramSpace() {
            ProgramSpaceView psView = null;
            if (this.mTabCtrl.SelectedItem != null) {
                TabItem item = this.mTabCtrl.SelectedItem as TabItem;
                if (item != null)
                    psView = item.Content as ProgramSpaceView;
            }
            return psView;
        }

        /// <summary>
        /// Static, so every instance of this window shares the same singleton.
        /// </summary>
        private static CommonDataObj gDataObj = CommonDataObj.GetInstance();

    }
}
