/*
 * Lets the user edit all project variables, one VariableEditItem row each, skipping the special
 * course variable. The add handler appends a row for a newly created variable. Saving and closing
 * both run CheckSave, so changes are committed and the window closes only when no row fails
 * validation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using ArduinoVP.CodeBlock.DataType;

namespace ArduinoVP.CodeBlock.View
{
    /// <summary>
    /// Interaction logic for VariableEditForm.xaml
    /// </summary>
    public partial class VariableEditForm : Window
    {
        /// <summary>
        /// Shared data object, kept static so every form uses the same instance.
        /// </summary>
        private static CommonDataObj gDataObj = CommonDataObj.GetInstance();

        public VariableEditForm()
        {
            InitializeComponent();
            this.Background = gDataObj.Brush_Variable;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mVarEditOp.AddVarEventHandler += ItemOp_AddVarEventHandler;
            mVarEditOp.SaveVarEventHandler += ItemOp_SaveVarEventHandler;

            List<VariableObj> vars = new List<VariableObj>();
            gDataObj.GetVariableObj(vars);

            foreach (VariableObj varObj in vars)
            {
                if (CommonDataObj.KEY_SYSTEM_PROJECT_COURSE.Equals(varObj.Name))
                    // 이 变量 是特殊变量。 처리하지 않음
                    continue;

                VariableEditItem item = new VariableEditItem();
                item.SetVariableObj(varObj);
                Panel.Children.Add(item);
            }
        }

        /// <summary>
        /// Checks rows from last to first and ORs their failure flags without stopping early, so
        /// every row is validated and gets its error mark; children that are not rows are ignored.
        /// </summary>
        private bool CheckSave() {
            int count = 0;
            bool result = false;
            count = Panel.Children.Count - 1;
            while (count >= 0) {
                VariableEditItem item = Panel.Children[count] as VariableEditItem;
                if (item != null)
                {
                    result |= item.IsUpdateVariableFailed();
                }
                count--;
            }

            return (result == false);
        }

        void ItemOp_SaveVarEventHandler(object sender, EventArgs e)
        {
            if (CheckSave()) {
                // Runs only after every row has written its name, type and value into its variable
                // object.
                gDataObj.UpdateAllVariable();
                Close();
            }
        }

        void ItemOp_AddVarEventHandler(object sender, EventArgs e)
        {
            VariableEditItem item = new VariableEditItem();
            gDataObj.FindAndSetMaximumVarID();
            item.SetVariableObj(gDataObj.createNewVarObj());
            Panel.Children.Add(item);
            mScrollView.ScrollToBottom();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!CheckSave()) {
                // Blocks closing while any row still fails validation.
                e.Cancel = true;
            }
        }
    }
}
