/*
 * Turns twelve slider settings into six named motor movement modules, passes each to the main
 * window and then asks the window to build. Each module is a list of key/value pairs keyed by the
 * DC motor view's constants. Most values are a fixed JSON-shaped prefix completed with a Value
 * field holding the slider's integer. InitAllData sets the default slider positions at
 * construction and again on reset. A separate handler opens a product information page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ArduinoVP.CodeBlock.LogicBox;
using System.Diagnostics;

namespace ArduinoVP.CodeBlock.GameModules
{
    /// <summary>
    /// Interaction logic for PushEggGame.xaml
    /// </summary>
    public partial class PushEggGame : GameBaseWindow
    {
        /// <summary>
        /// The main window is stored before InitAllData runs because the play handler sends every
        /// module through it. InitAllData must follow InitializeComponent, since the sliders it
        /// sets are created there.
        /// </summary>
        public PushEggGame(MainWindow win)
        {
            InitializeComponent();
            mWin = win;

            InitAllData();
        }

        /// <summary>
        /// The cast truncates toward zero, so a slider at 74.9 gives "74".
        /// </summary>
        String GetSliderIntStr(Slider s)
        {
            return ((int)s.Value).ToString();
        }

        private void PlayPushEggGame(object sender, MouseButtonEventArgs e)
        {
            //Start game
            //Forword
            String objectValueStr = "{\"Type\":1,\"Name\":null,\"IsConst\":true,\"IsSystemVar\":false,\"UID\":741,";



            // Each value is the shared prefix plus a Value field and a closing brace. For example,
            // forward_speed at 75 yields the prefix followed by "Value":"75"}. The forward list
            // feeds both motors' speed and duration from the same two sliders.
            List<KeyValueDataObj> FORWORD_LIST = new List<KeyValueDataObj>();
            FORWORD_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_SPEED_1,
                    objectValueStr + "\"Value\":\"" + GetSliderIntStr(forward_speed) + "\"}"));
            FORWORD_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_DURATION_1,
                objectValueStr + "\"Value\":\"" + GetSliderIntStr(forward_time) + "\"}"));
            FORWORD_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_SPEED_2,
            objectValueStr + "\"Value\":\"" + GetSliderIntStr(forward_speed) + "\"}"));
            FORWORD_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_DURATION_2,
                objectValueStr + "\"Value\":\"" + GetSliderIntStr(forward_time) + "\"}"));

            // Each list is handed to the main window under its own name before the next list is
            // built.
            mWin.StartGameModule("Forward", FORWORD_LIST);

            List<KeyValueDataObj> BACKWARD_LIST = new List<KeyValueDataObj>();
            BACKWARD_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_SPEED_1,
                    objectValueStr + "\"Value\":\"" + GetSliderIntStr(backward_speed) + "\"}"));
            BACKWARD_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_DURATION_1,
                objectValueStr + "\"Value\":\"" + GetSliderIntStr(backward_time) + "\"}"));
            BACKWARD_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_SPEED_2,
            objectValueStr + "\"Value\":\"" + GetSliderIntStr(backward_speed) + "\"}"));
            BACKWARD_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_DURATION_2,
                objectValueStr + "\"Value\":\"" + GetSliderIntStr(backward_time) + "\"}"));

            mWin.StartGameModule("Backward", BACKWARD_LIST);


            // The turning lists disable one motor by setting its enable key to the plain string
            // "0" rather than the JSON-shaped form. They give speed and duration only for the
            // other motor, so here motor 2 is off and motor 1 runs.
            List<KeyValueDataObj> FORWORD_LEFT_LIST = new List<KeyValueDataObj>();
            FORWORD_LEFT_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_SPEED_1,
                    objectValueStr + "\"Value\":\"" + GetSliderIntStr(forward_left_speed) + "\"}"));
            FORWORD_LEFT_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_DURATION_1,
                objectValueStr + "\"Value\":\"" + GetSliderIntStr(forward_left_time) + "\"}"));
            FORWORD_LEFT_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_ENABLE_2,
            "0"));

            mWin.StartGameModule("Forward_Left", FORWORD_LEFT_LIST);


            // This is the mirror of the left turn: motor 1 is disabled and motor 2 takes the
            // forward_right slider values.
            List<KeyValueDataObj> FORWORD_RIGHT_LIST = new List<KeyValueDataObj>();
            FORWORD_RIGHT_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_ENABLE_1,
                    "0"));
            FORWORD_RIGHT_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_SPEED_2,
            objectValueStr + "\"Value\":\"" + GetSliderIntStr(forward_right_speed) + "\"}"));
            FORWORD_RIGHT_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_DURATION_2,
                  objectValueStr + "\"Value\":\"" + GetSliderIntStr(forward_right_time) + "\"}"));

            mWin.StartGameModule("Forward_Right", FORWORD_RIGHT_LIST);

            // This uses the same key pattern as Forward_Left and differs only in which sliders
            // feed it. No list carries a direction key.
            List<KeyValueDataObj> BACKWORD_LEFT_LIST = new List<KeyValueDataObj>();
            BACKWORD_LEFT_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_ENABLE_2,
                    "0"));
            BACKWORD_LEFT_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_SPEED_1,
            objectValueStr + "\"Value\":\"" + GetSliderIntStr(back_left_speed) + "\"}"));
            BACKWORD_LEFT_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_DURATION_1,
                objectValueStr + "\"Value\":\"" + GetSliderIntStr(back_left_time) + "\"}"));

            mWin.StartGameModule("Backward_Left", BACKWORD_LEFT_LIST);


            List<KeyValueDataObj> BACKWORD_RIGHT_LIST = new List<KeyValueDataObj>();
            BACKWORD_RIGHT_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_ENABLE_1,
                    "0"));
            BACKWORD_RIGHT_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_SPEED_2,
            objectValueStr + "\"Value\":\"" + GetSliderIntStr(back_right_speed) + "\"}"));
            BACKWORD_RIGHT_LIST.Add(new KeyValueDataObj(LBView_DCMotor_V2.KEY_DCMOTOR_DURATION_2,
                objectValueStr + "\"Value\":\"" + GetSliderIntStr(back_right_time) + "\"}"));


            mWin.StartGameModule("Backward_Right", BACKWORD_RIGHT_LIST);



            // The build is requested only after all six modules have been passed to the main
            // window.
            mWin.Run_Build();
        }

        /// <summary>
        /// Opens a fixed product information web address with the system's default handler through
        /// Process.Start.
        /// </summary>
        private void PushEggInfo(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://products.example/products-data?id=408");
        }

        /// <summary>
        /// Every speed slider goes to 75 and every time slider to 3000. The play handler reads the
        /// sliders directly, so these are the values a build uses if the user changes nothing.
        /// </summary>
        void InitAllData()
        {
            forward_speed.Value = 75;
            backward_speed.Value = 75;
            forward_left_speed.Value = 75;
            forward_right_speed.Value = 75;
            back_left_speed.Value = 75;
            back_right_speed.Value = 75;
            forward_time.Value = 3000;
            backward_time.Value = 3000;
            forward_left_time.Value = 3000;
            forward_right_time.Value = 3000;
            back_left_time.Value = 3000;
            back_right_time.Value = 3000;
        }

        /// <summary>
        /// Puts all twelve sliders back to the defaults by reusing InitAllData.
        /// </summary>
        private void resetCanCarGame(object sender, MouseButtonEventArgs e)
        {
            InitAllData();
        }
    }
}
