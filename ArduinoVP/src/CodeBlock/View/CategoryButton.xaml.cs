/*
 * Provides a WPF button that serves as a collapsible category header over a list of child category
 * buttons. Add records a child and copies this button's background and text brush onto it, but
 * does not place it in any panel; Clear and RemoveCustomModuleBtn take children back out of their
 * panels. Clicking expands or collapses the children only while IsCategory is true, because that
 * setter attaches the Click handler. Children are found and removed by their LogicBoxManager. The
 * optional function button reports presses through BtnFunctionClickEvent.
 */
using CommUtil;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ArduinoVP.CodeBlock.View{
    /// <summary>
    /// CategoryButton.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CategoryButton : Button{
        public BitmapImage IMG_CollapseClose { get; set; }
        public BitmapImage IMG_CollapseOpen { get; set; }
        public LogicBoxManager LBManager { get; set; }
        public LogicBox.LogicBoxType MyLogicBoxType { get; set; }
        public CategoryButton ParentCategoryButton { get; set; }

        private Brush mBgBrush;
        private Brush mTxtBrush;

        private List<CategoryButton> mListSubButton = new List<CategoryButton>();

        // 기능 버튼 클릭 이벤치 핸들러
        public event EventHandler<RoutedEventArgs> BtnFunctionClickEvent;
        
        public CategoryButton(){
            InitializeComponent();
            
            // Dark gray default background, which Add copies to each child unless SetBGColor has
            // replaced it first.
            var br = new SolidColorBrush();
            br.Color = Color.FromArgb(255, 48, 48, 48);
            this.Background = br;
        }

        public void Add(CategoryButton cb){
            mListSubButton.Add(cb);
            cb.ParentCategoryButton = this;
            cb.Background = this.Background;
            // Passes whatever brush SetTxtColor last stored, so call SetTxtColor before adding
            // children if they should match this button's text color.
            cb.SetTxtColor(mTxtBrush);
            cb.Focusable = false;
            cb.ExpandColumnCategoryName();
        }

        /// <summary>
        /// With a null panel nothing is removed and the child list is kept intact.
        /// </summary>
        public void Clear(DockPanel parentPanel){
            if (parentPanel != null){
                for (int i=0; i<mListSubButton.Count; i++)
                    parentPanel.Children.Remove(mListSubButton[i]);

                mListSubButton.Clear();
            }
        }

        public void EnableFunctionButton(string imgFilename ){
            if (StringUtil.IsStrNull(imgFilename) == false){
                try{
                    BitmapImage bImg = new BitmapImage();
                    bImg.BeginInit();
                    bImg.UriSource = new Uri("pack://application:,,,/Resources/" + imgFilename);
                    bImg.EndInit();

                    btnFunc.Visibility = Visibility.Visible;
                    btnFunc.ImgSource = bImg;
                }
                catch(Exception){
                    
                }
            }
        }

        // 하위 grid의 column-span을 3로 수정한다.
        public void ExpandColumnCategoryName(){
            Grid.SetColumnSpan(categoryName, 3);
        }

        public void SetBGColor(Brush bgBrush){
            mBgBrush = bgBrush;
            imgPanel.Background = bgBrush;
            this.Background = bgBrush;
        }

        public void SetTxtColor(Brush txtBrush){
            mTxtBrush = txtBrush;
            categoryName.Foreground = mTxtBrush;
        }

        /// <summary>
        /// Returns the index of the first child whose LBManager matches lbMgr, or -1 when lbMgr is
        /// null or no child matches.
        /// </summary>
        public int GetCustomModuleIndex( LogicBoxManager lbMgr ){
        int chkIx = -1;
        if (lbMgr == null)
            return chkIx;

            for (int i=0; i<mListSubButton.Count; i++) {
                var cb = mListSubButton[i];
                if (lbMgr == cb.LBManager) {
                    chkIx = i;                    
                    break;
                }
            }

            return chkIx;
        }

        public int GetChildCount(){
            return mListSubButton.Count;
        }

        public CategoryButton GetChild( int ix){
            CategoryButton whatReturn = null;
            // Indexes outside the list return null rather than throwing.
            if ((ix >= 0) && (ix < mListSubButton.Count))
                whatReturn = mListSubButton[ix];

            return whatReturn;
        }

        public void RemoveCustomModuleBtn()
        {
            RemoveCustomModuleBtn(null);
        }

        /// <summary>
        /// A null lbMgr removes every module child; otherwise only module children whose manager
        /// matches lbMgr are removed.
        /// </summary>
        public void RemoveCustomModuleBtn( LogicBoxManager lbMgr ){

            // Walks backwards so RemoveAt does not shift children not yet visited. For example,
            // with [A module, B plain, C module] and a null argument, C and then A are removed,
            // leaving [B].
            for ( int i=mListSubButton.Count-1; i>=0; i-- ) {
                var cb = mListSubButton[i];

                if (cb.LBManager != null) {
                    if (cb.LBManager.IsModule) {
                        if ((lbMgr == null) || (lbMgr == cb.LBManager)) {
                            var parentMask = cb.Parent as Panel;
                            if (parentMask != null)
                                parentMask.Children.Remove(cb);

                            mListSubButton.RemoveAt(i);
                        }
                    }
                }
            }

        }





        #region properties 

        public bool IsCategory{
            get{
                return mIsCategory;
            }
            // Collapse and expand behaviour exists only while this is true, because the Click
            // handler is attached here and detached when it is set to false.
            set{
                mIsCategory = value;
                if (mIsCategory){
                    imgAdd.Visibility = Visibility.Visible;
                    this.Click += Button_Click;
                }
                else{
                    imgAdd.Visibility = Visibility.Hidden;
                    this.Click -= Button_Click;
                }
            }
        }

        public string CategoryText{
            get{
                return categoryName.Text;
            }
            set{
                categoryName.Text = value;
            }
        }

        public double GridWidth{
            get{
                return mGrid.Width;
            }
            set{
                mGrid.Width = value;
            }
        }
        #endregion


        
        private bool mIsCategory = false;
        // 서브 버튼 열림/닫힘 플래그
        private bool isExpand = false;
        #region event handlers
        private void Button_Click(object sender, RoutedEventArgs e){
            // 하위 버튼이 없으면 자기자신만..
            if ((mListSubButton == null) || (mListSubButton.Count == 0))
                return;

            // toggled when clicked
            isExpand = !isExpand;
            if (isExpand){
                // The collapse icons are optional, so a null image leaves the current one in
                // place.
                if (IMG_CollapseOpen != null)
                    imgAdd.Source = IMG_CollapseOpen;

                // 하위 버튼 open
                foreach (CategoryButton cb in mListSubButton)
                    cb.Visibility = Visibility.Visible;
            }
            else{
                if (IMG_CollapseClose != null)
                    imgAdd.Source = IMG_CollapseClose;

                // 하위 버튼 close
                foreach (CategoryButton cb in mListSubButton)
                    cb.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Forwards the inner button as the sender together with the original mouse arguments.
        /// </summary>
        private void btnFunc_MouseDown(object sender, MouseButtonEventArgs e){
            // 외부로 이벤트 전달
            BtnFunctionClickEvent?.Invoke(sender, e);
        }
        
        #endregion
    }
}
