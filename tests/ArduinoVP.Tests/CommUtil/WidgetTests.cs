/*
 * Tests check the WinForms widgets, the combo, track-bar and validation helpers, the I18n controls
 * and the loading form by setting properties and asserting on what the controls then show. Images
 * are compared by reference, so each solid-colour bitmap from Fill acts as an identity token. The
 * translation tests expect the keys CB_EXIT and SERIAL_SPEED to resolve to English text. The
 * loading-form test pumps messages on the test thread while a worker thread asks the form to show
 * itself.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CommUtil;
using CommUtil.I18nControl;
using CommUtil.MyControl;
using CommUtil.ToolKit;
using Xunit;

namespace ArduinoVP.Tests.CommUtilTests
{
    // C9: the WinForms widgets, the helpers and the I18n controls
    public class WidgetTests
    {
        private static Bitmap Fill(Color color)
        {
            Bitmap bmp = new Bitmap(8, 8);
            // The Graphics is disposed before returning, while the bitmap itself goes to the
            // caller.
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(color);
            }
            return bmp;
        }

        [Fact]
        public void ImageButtonAndSwitchShowTheirStatus()
        {
            Bitmap on = Fill(Color.Red);
            Bitmap off = Fill(Color.Blue);
            ImageButton button = new ImageButton { ImageOn = on, ImageOff = off, IsAutoOff = true };
            // Starting at null lets Assert.True tell a missing event apart from a false status.
            bool? raised = null;
            button.StatusChange += (s, status) => raised = status;

            button.Status = true;
            Assert.Same(on, button.Image);
            // The event is only checked after the explicit FireStatusChange call.
            button.FireStatusChange();
            Assert.True(raised);

            ImageSwitch sw = new ImageSwitch { ImageOn = on, ImageOff = off, DrawImageMode = DrawImageModes.Background };
            sw.Status = true;
            Assert.Same(on, sw.BackgroundImage);
            // Whatever blinking StartBlank starts, StopBlank is expected to leave the switch off
            // and showing the off image.
            sw.StartBlank(-1, false);
            sw.StopBlank();
            Assert.False(sw.Status);
            Assert.Same(off, sw.BackgroundImage);
        }

        [Fact]
        public void BarsMapPercentagesToValues()
        {
            LRangeBar range = new LRangeBar { MinValue = 0, MaxValue = 10, Step = 1 };
            range.NowMaxValue = 8;
            // With Step 1, 3.7 is expected to snap to 4, and a maximum of 8 in the range 0 to 10
            // gives 0.8.
            range.NowMinValue = 3.7;
            Assert.Equal(4, range.NowMinValue);
            Assert.Equal(0.8f, range.PercentageMax, 3);

            LTrackBar track = new LTrackBar();
            track.EnableNumberMode(0, 100, 5);
            // With step 5, 47 is expected to snap to 45, and TextEnd shows the upper bound as
            // text.
            track.Number = 47;
            Assert.Equal(45, track.Number);
            Assert.Equal("100", track.TextEnd);

            FadeValueBar fade = new FadeValueBar();
            // A percentage of 2 is clamped to 1, so percentages run from 0 to 1.
            fade.Percentage = 2;
            Assert.Equal(1, fade.Percentage);
        }

        [Fact]
        public void ComboHelpersFindValuesAndTexts()
        {
            ComboBoxWithValues box = new ComboBoxWithValues();
            box.Items.AddRange(new object[] { "Low", "High" });
            box.ItemsValue.Add("10");
            box.ItemsValue.Add("90");

            // The value "90" sits at index 1, so "High" becomes the selection, while
            // FindIndexInComboItem matches shown text and gives -1 when nothing matches.
            UIUtil.SetStringToComboBox(box, "90");
            Assert.Equal("90", box.SelectedItemValue);
            Assert.Equal(0, UIUtil.FindIndexInComboItem(box, "Low"));
            Assert.Equal(-1, UIUtil.FindIndexInComboItem(box, "none"));
            Assert.Equal("High", ControlUtil.GetItemByText("High", box));
            // "Hi" finds index 1 because FindComboboxItem matches the start of an item's text.
            Assert.Equal(1, ControlUtil.FindComboboxItem(box, "Hi"));

            // values set after the handle exists leave the shown items and the selection alone
            ComboBoxWithValues shown = new ComboBoxWithValues();
            shown.CreateControl();
            shown.Items.AddRange(new object[] { "Low", "High" });
            shown.SelectedIndex = 1;
            shown.ItemsValue = box.ItemsValue;
            Assert.Equal(new object[] { "Low", "High" }, shown.Items.Cast<object>());
            Assert.Equal("90", shown.SelectedItemValue);

            // snapping stays within the bar's range
            TrackBar bar = new TrackBar { Maximum = 9, TickFrequency = 5, Value = 8 };
            // The nearest tick to 8 is 10, which is past Maximum 9, so the value is expected to
            // end at 9.
            UIUtil.FixTrackerBarInterval(bar);
            Assert.Equal(9, bar.Value);

            // The 8x8 source is stretched to exactly 4x2, without keeping its aspect ratio.
            Bitmap resized = UIUtil.GetResizedImage(Fill(Color.Green), 4, 2);
            Assert.Equal(new Size(4, 2), resized.Size);
        }

        [Fact]
        public void ValidationShowsTheStringOfItsKey()
        {
            TextBox text = new TextBox { Text = "abc" };
            ErrorProvider errors = new ErrorProvider();

            // "abc" has 3 characters, below the minimum of 4, so the check fails and writes its
            // message into the ErrorProvider.
            Assert.False(ControlUtil.CheckTextLength(text, 4, 8, "Name", null, errors, null));
            Assert.Equal("Name must be 4 to 8 characters long.", errors.GetError(text));
            Assert.True(ControlUtil.CheckTextNumberRange(new TextBox { Text = "5" }, "Count", null, 1, 9, errors, null));
        }

        [Fact]
        public void I18nControlsAndLoadingFormShowTheirText()
        {
            I18nButton button = new I18nButton { I18nKey = "CB_EXIT" };
            // Text starts out as the raw key and is expected to show the translation once the
            // handle is created.
            button.Text = "CB_EXIT";
            button.CreateControl();
            Assert.Equal("Exit", button.Text);

            IconLinkLabel link = new IconLinkLabel { LinkText = "plain" };
            Assert.Equal("plain", link.LinkText);
            link.I18nKey = "SERIAL_SPEED";
            Assert.Equal("Speed", link.LinkText);
            // An unknown key is expected to fall back to showing the key itself.
            Assert.Equal("NO_SUCH_KEY", new I18nLabel { I18nKey = "NO_SUCH_KEY" }.Text);

            using (LoadingForm loading = new LoadingForm("Loading"))
            {
                loading.SetPercentage(40);
                loading.SetTitle("Building");
                Assert.Equal("Building", loading.Text);

                // shown from a worker thread, it is shown on the thread that made it
                Thread worker = new Thread(loading.SafeShow);
                worker.Start();
                // Pumping messages here lets the call marshalled from the worker run on the test
                // thread.
                while (worker.IsAlive)
                {
                    Application.DoEvents();
                }
                Assert.False(loading.InvokeRequired);
                Assert.True(loading.Visible);
            }
        }
    }
}
