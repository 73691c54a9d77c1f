/*
 * Dialog that lets the user pick a course. CourseID starts at SYS_PROJECT_TYPE_CAR, and the button
 * sets it to the selected index plus one (the first item gives 1, the second gives 2) before
 * closing.
 */
using ArduinoVP.Lang;
using System.Windows;
using System.Windows.Controls;

namespace ArduinoVP
{
    /// <summary>
    /// ProjectTypeChooseForm.xaml 的互動邏輯
    /// </summary>
    public partial class ProjectTypeChooseForm : Window
    {
        public int CourseID { get; set; }

        public ProjectTypeChooseForm()
        {
            InitializeComponent();
            CourseID = CommonDataObj.SYS_PROJECT_TYPE_CAR;
            cmbCourse.Items.Add(R.getStr("Course_SixFeetRobot"));
            cmbCourse.Items.Add(R.getStr("Course_PlantFactory"));
            cmbCourse.SelectedIndex = 0;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            if (cmbCourse.SelectedIndex >= 0)
            {
                CourseID = cmbCourse.SelectedIndex + 1;
            }
            this.Close();
        }
    }
}
