/*
 * Provides two WPF controls. AutoGreyableImage shows a greyscale copy of its picture while
 * disabled and restores the colour picture when re-enabled. AppButton exposes an ImgSource
 * dependency property and mirrors it onto its btnIcon image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using System.Windows.Media.Animation;
using System.Windows.Interop;

namespace ArduinoVP.CodeBlock.View
{
    public class AutoGreyableImage : System.Windows.Controls.Image
    {
        static  AutoGreyableImage() 
        {
            // Overriding the IsEnabled metadata for this type alone makes the callback run on each
            // enable change without affecting other Image elements.
            System.Windows.UIElement.IsEnabledProperty.OverrideMetadata(typeof(AutoGreyableImage),
            new System.Windows.FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnAutoGreyScaleImageIsEnabledPropertyChanged)));

        }

        private static void OnAutoGreyScaleImageIsEnabledPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            AutoGreyableImage image = source as AutoGreyableImage;
            bool isImageEnabled = Convert.ToBoolean(args.NewValue);
            if (image != null)
            {

                if (isImageEnabled)
                {
                    //enable the image         
                    //from FormatConvertedBitmap
                    image.Source = ((FormatConvertedBitmap)(image.Source)).Source; //Set it to the color image.          
                    image.OpacityMask = null;
                }
                else
                {
                    //disable the image        
                    //this needs to happen first, as you'll lose the source if we've replaced it with a FormatConvertedBitmap                   
                    BitmapImage bmpImage = new BitmapImage(new Uri(image.Source.ToString()));
                    // The Gray32Float conversion drops the colour, while the wrapped original
                    // bitmap stays reachable through its Source, which the enable branch reads
                    // back.
                    image.Source = new FormatConvertedBitmap(bmpImage, PixelFormats.Gray32Float, null, 0);
                    // Using the colour bitmap as an opacity mask keeps transparent pixels
                    // transparent, because Gray32Float has no alpha channel.
                    image.OpacityMask = new ImageBrush(bmpImage);
                }
            }
        }

    }
    // -----------------------------
    // App button
    public partial class AppButton : System.Windows.Controls.Button
    {
        public AppButton()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty ImgSourceProperty = DependencyProperty.Register("ImgSource",
            typeof(ImageSource), typeof(AppButton), new FrameworkPropertyMetadata(new PropertyChangedCallback(ImgSource_PropertyChanged)));
        
        /// <summary>
        /// The getter reads btnIcon instead of the dependency property, so every write path must
        /// also update btnIcon.
        /// </summary>
        public ImageSource ImgSource
        {
            get
            {
                return btnIcon.Source;
            }
            set
            {
                SetValue(ImgSourceProperty, value);
                btnIcon.Source = value;
            }
        }

        private static void ImgSource_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AppButton owner = d as AppButton;
            if (owner == null)
            {
                return;
            }

            // Values set from XAML or bindings bypass the CLR setter, so this callback sends them
            // through it to reach btnIcon. The setter's SetValue then passes the same value, which
            // raises no further change and ends the recursion.
            owner.ImgSource = e.NewValue as ImageSource;
        }

    }
}
