using ArduinoVP.BrivetorControl;
using System.Windows;

namespace ArduinoVP.CodeBlock.View{
    public class BrivetorHardwareWindow : BrivetorWindow{

        SlideImageViewCtrl mViewCtrl;
        /// <summary>
        /// Static, so every window shares one CommonDataObj instance.
        /// </summary>
        static CommonDataObj gDataObj = CommonDataObj.GetInstance();
        public BrivetorHardwareWindow(){
            InitializeComponent();

            // The viewer is created here and added to brivetorContent, so it exists before the
            // window is shown.
            mViewCtrl = new SlideImageViewCtrl();
            brivetorContent.Children.Add(mViewCtrl);

            this.Background = gDataObj.Brush_ProgWorkArea;
        }

        private void BrivetorHardwareWindow_Loaded(object sender, RoutedEventArgs e){
            
        }
    }
}
