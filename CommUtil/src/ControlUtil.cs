/*
 * Static helpers for WinForms screens: searching and walking control trees, keyboard handlers that
 * move focus or filter keys, message boxes, proportional resizing, and validation of text input.
 * The three message-box methods first move onto the owner control's UI thread through Invoke and
 * the private delegate types. They then show the box and can log through an NLog logger. The
 * Check* validators share ShowErrorProvider, which builds a localized message from I18nUtil and
 * logs it. It then reports the message on an ErrorProvider beside the control or in an error box,
 * and focuses the control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using NLog;

namespace CommUtil
{
  public class ControlUtil
  {

    /// <summary>
    /// Shared localization source for the default captions and the validation messages.
    /// </summary>
    private static I18nUtil mI18nUtil = I18nUtil.GetInstance();


    /// <summary>
    /// Search Control innert control, by name.
    /// </summary>
    public static Control FindControlByName(Control control, string name)
    {
      Control result = null;

      // Depth-first search: each child's own name is checked, then that child's subtree is
      // searched before the next sibling, so the first match in that order wins. A name rejected
      // by StringUtil.IsStrNull returns null without searching, and the root control itself is
      // never compared.
      if (!StringUtil.IsStrNull(name))
      {
        IEnumerator e = GetComponents(control);

        while (e.MoveNext())
        {
          Control cnode = e.Current as Control;
          if (cnode != null)
          {
            if (name.Equals(cnode.Name))
            {
              result = cnode;
              break;
            }
            else if ((result = FindControlByName(cnode, name)) != null)
            {
              break;
            }
          }
        }
      }

      return result;
    }


    /// <summary>
    /// Returns an enumerator over direct children only; callers recurse for deeper levels.
    /// </summary>
    public static IEnumerator GetComponents(Control ctrl)
    {
      return (ctrl.Controls.GetEnumerator());
    }

    /// <summary>
    /// Meant as a KeyDown handler. Up sends Shift+Tab ("+" is the SendKeys code for Shift) to move
    /// focus to the previous control, and Down and Enter send Tab to move to the next one. Other
    /// keys pass through untouched.
    /// </summary>
    public static void AutoSendTab(object sender, KeyEventArgs e)
    {
      switch (e.KeyCode)
      {
        case Keys.Up:
          SendKeys.Send("+{tab}");
          break;
        case Keys.Down:
        case Keys.Return:
          SendKeys.Send("{tab}");
          break;
      }
    }

    /// <summary>
    /// KeyPress handler: setting Handled drops the character. Control characters such as Backspace
    /// stay allowed so editing still works. Char.IsDigit also accepts non-ASCII Unicode decimal
    /// digits.
    /// </summary>
    public static void KeyPressOnlyDigit(object sender, KeyPressEventArgs e)
    {
      if (!Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar))
      {
        e.Handled = true;
      }
    }

    /// <summary>
    /// Same filter as KeyPressOnlyDigit, but letters of any script also pass.
    /// </summary>
    public static void KeyPressOnlyLetterAndDigit(object sender, KeyPressEventArgs e)
    {
      if (!Char.IsLetterOrDigit(e.KeyChar) && !Char.IsControl(e.KeyChar))
      {
        e.Handled = true;
      }

    }

    public static void ShowErrorMsgBox(IWin32Window owner, string msg)
    {
      ShowErrorMsgBox(owner, msg, null, null, null);
    }

    public static void ShowErrorMsgBox(IWin32Window owner, string msg, string caption)
    {
      ShowErrorMsgBox(owner, msg, caption, null, null);
    }

    /// <summary>
    /// When the owner is a Control that needs invoking, the call is re-posted through Invoke with
    /// the same arguments and this invocation returns, so the box opens on the owner's UI thread.
    /// The cast to ShowErrorMsgBoxDelegate picks this five-argument overload out of the method
    /// group. A null caption becomes the localized "CS_ERROR" text.
    /// </summary>
    public static void ShowErrorMsgBox(IWin32Window owner, string msg, string caption, ILogger mLogger, Exception e)
    {
      if (owner != null)
      {
        Control ctrl = owner as Control;
        if (ctrl != null)
        {
          if (ctrl.InvokeRequired)
          {
            ctrl.Invoke((ShowErrorMsgBoxDelegate)ShowErrorMsgBox, new Object[] { owner, msg, caption, mLogger, e });
            return;
          }
        }
      }

      if (caption == null)
      {
        caption = mI18nUtil.GetString("CS_ERROR"); ;
      }

      // If showing the box with the owner throws, it is shown again with no owner so the message
      // is still seen.
      try
      {
        MessageBox.Show(owner, msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      catch (Exception)
      {
        MessageBox.Show(null, msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }

      // The log entry is written only after the modal box is closed. It is logged at Error level
      // together with the exception, which may be null.
      if (mLogger != null)
      {
        if (mLogger.IsErrorEnabled)
        {
          mLogger.Error(e, msg);
        }
      }
    }

    public static void ShowInfoMsgBox(IWin32Window owner, string msg)
    {
      ShowInfoMsgBox(owner, msg, null, null, null);
    }

    public static void ShowInfoMsgBox(IWin32Window owner, string msg, string caption)
    {
      ShowInfoMsgBox(owner, msg, caption, null, null);
    }

    /// <summary>
    /// Same thread hop, fallback and caption rule as ShowErrorMsgBox, with the "CS_INFO" caption
    /// and an Information icon. The optional log entry is written at Warn level, not Info.
    /// </summary>
    public static void ShowInfoMsgBox(IWin32Window owner, string msg, string caption, ILogger mLogger, Exception e)
    {
      if (owner != null)
      {
        Control ctrl = owner as Control;
        if (ctrl != null)
        {
          if (ctrl.InvokeRequired)
          {
            ctrl.Invoke((ShowInfoMsgBoxDelegate)ShowInfoMsgBox, new Object[] { owner, msg, caption, mLogger, e });
            return;
          }
        }
      }

      if (caption == null)
      {
        caption = mI18nUtil.GetString("CS_INFO");
      }

      try
      {
        MessageBox.Show(owner, msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
      catch (Exception)
      {
        MessageBox.Show(null, msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
      }

      if (mLogger != null)
      {
        if (mLogger.IsWarnEnabled)
        {
          mLogger.Warn(e, msg);
        }
      }

    }

    public static Boolean ShowWarnMsgBox(IWin32Window owner, string msg)
    {
      return (ShowWarnMsgBox(owner, msg, null, null, null));
    }

    public static Boolean ShowWarnMsgBox(IWin32Window owner, string msg, string caption)
    {
      return (ShowWarnMsgBox(owner, msg, caption, null, null));
    }

    /// <summary>
    /// Asks a Yes/No question with a Warning icon and returns true only for Yes. Across threads,
    /// the answer comes back as the object returned by Invoke and is unboxed. The logger writes at
    /// Warn level only when the user picks Yes. Any exception from showing the box is swallowed and
    /// leaves dr at None, so the result is false.
    /// </summary>
    public static Boolean ShowWarnMsgBox(IWin32Window owner, string msg, string caption, ILogger mLogger, Exception e)
    {
      if (owner != null)
      {
        Control ctrl = owner as Control;
        if (ctrl != null)
        {
          if (ctrl.InvokeRequired)
          {
            return ((Boolean)ctrl.Invoke((ShowWarnMsgBoxDelegate)ShowWarnMsgBox, new Object[] { owner, msg, caption, mLogger, e }));
          }
        }
      }

      if (caption == null)
      {
        caption = mI18nUtil.GetString("CS_WARN"); ;
      }

      DialogResult dr = DialogResult.None;
      try
      {
        dr = MessageBox.Show(owner, msg, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        if (dr == DialogResult.Yes)
        {
          if (mLogger != null)
          {
            if (mLogger.IsWarnEnabled)
            {
              mLogger.Warn(e, msg);
            }
          }
        }
      }
      catch (Exception)
      {
      }
      return (dr == DialogResult.Yes);
    }

    /// <summary>
    /// Shows the error icon beside the control and moves focus there so the user can correct it. An
    /// empty message clears the ErrorProvider indicator.
    /// </summary>
    public static void SetErrorAndFocus(ErrorProvider errPorvider, Control errCtrl, string errMsg)
    {
      errPorvider.SetError(errCtrl, errMsg);

      errCtrl.Focus();
    }


    /// <summary>
    /// Scales size and position by the ratio of new to original form size, multiplying before
    /// dividing so integer truncation happens once. Example: a width of 100 with form widths 800 to
    /// 1000 gives 100*1000/800 = 125, and a left of 30 becomes 37 after truncation. A zero original
    /// width or height throws DivideByZeroException.
    /// </summary>
    public static void ControlScale(Control ctrl, Size origFormSize, Size newFormSize)
    {
      //  這裡比較重要，就是根據當前窗體大小和原來窗體大小之比，重新設置控件的大小和位置  
      ctrl.Width = (ctrl.Width * newFormSize.Width) / origFormSize.Width;//按比例設置控件的寬度  
      ctrl.Height = (ctrl.Height * newFormSize.Height) / origFormSize.Height;//按比例設置控件的高度  
      ctrl.Left = (ctrl.Left * newFormSize.Width) / origFormSize.Width; //設置控件到左面的新位置  
      ctrl.Top = (ctrl.Top * newFormSize.Height) / origFormSize.Height;//設置控件到頂端的新位置  
    }

    /// <summary>
    /// Converts the image to an icon through a temporary Bitmap's HICON. A null image leaves the
    /// form's icon unchanged.
    /// </summary>
    public static void DrawFormIcon(Form form, Image img)
    {
      if (img != null)
      {
        using (Bitmap bmp = new Bitmap(img))
        {
          form.Icon = Icon.FromHandle(bmp.GetHicon());
        }
      }
    }


    /// <summary>
    /// Delegate types matching the five-argument message-box overloads; they are needed to cast the
    /// overloaded method groups for Control.Invoke.
    /// </summary>
    delegate void ShowErrorMsgBoxDelegate(IWin32Window owner, string msg, string caption, ILogger mLogger, Exception e);
    delegate void ShowInfoMsgBoxDelegate(IWin32Window owner, string msg, string caption, ILogger mLogger, Exception e);
    delegate Boolean ShowWarnMsgBoxDelegate(IWin32Window owner, string msg, string caption, ILogger mLogger, Exception e);

    /// <summary>
    /// Uses one key for the normal, selected and state images so the node's icon doesn't change
    /// when it is selected.
    /// </summary>
    public static void SetTreeNodeNoChangeImageKey(TreeNode treeNode, String imageKey)
    {
      treeNode.ImageKey = imageKey;
      treeNode.SelectedImageKey = imageKey;
      treeNode.StateImageKey = imageKey;
    }


    /// <summary>
    /// Post-order walk: every descendant is appended before its parent, so srcCtrl ends up last.
    /// Entries already in result are kept, and a null control adds nothing.
    /// </summary>
    public static void SearchAllControls(Control srcCtrl, IList<Control> result)
    {
      if (srcCtrl != null)
      {
        IEnumerator e = GetComponents(srcCtrl);

        while (e.MoveNext())
        {
          SearchAllControls(e.Current as Control, result);
        }

        result.Add(srcCtrl);
      }
    }

    /// <summary>
    /// Collects baseCtrl and all its descendants first, then assigns the same Font object to each
    /// one.
    /// </summary>
    public static void SetAllControlsFont(Control baseCtrl, Font font)
    {
      IList<Control> result = new List<Control>();
      SearchAllControls(baseCtrl, result);

      foreach (Control ctrl in result)
      {
        ctrl.Font = font;
      }
    }

    /// <summary>
    /// Check text length range of control.
    /// </summary>
    public static Boolean CheckTextLength(Control ctrl, int minLen, int maxLen, String ctrlName, String errorMsgKey, ErrorProvider errProvider, ILogger logger)
    {
      // Returns false when ctrl is null (with no message) or when the length is outside
      // minLen..maxLen inclusive. Example: with minLen 2 and maxLen 5, "abcdef" (6 chars) fails
      // and passes { ctrlName, "2", "5" } as message parameters, while "ab" and "abcde" pass.
      bool result = false;

      if (ctrl != null)
      {
        String strInput = ctrl.Text;

        if (strInput.Length < minLen || strInput.Length > maxLen)
        {
          ShowErrorProvider(ctrl, "CS_VERR_TEXT_LEN", errorMsgKey, errProvider, logger, new String[] { ctrlName, minLen.ToString(), maxLen.ToString() });
        }
        else
        {
          result = true;
        }
      }

      return result;
    }

    /// <summary>
    /// Check whether data of control is null
    /// </summary>
    public static Boolean CheckTextNotBlank(Control ctrl, String ctrlName, String errorMsgKey, ErrorProvider errProvider, ILogger logger)
    {
      // A null control gives false without any message; StringUtil.IsStrNull decides what counts
      // as blank.
      bool result = false;

      if (ctrl != null)
      {
        if (StringUtil.IsStrNull(ctrl.Text))
        {
          ShowErrorProvider(ctrl, "CS_VERR_TEXT_BLANK", errorMsgKey, errProvider, logger, new String[] { ctrlName });
        }
        else
        {
          result = true;
        }
      }

      return result;
    }

    /// <summary>
    /// Check data of control is number and in range or not. If not number or not in range, return false.
    /// </summary>
    public static Boolean CheckTextNumberRange(Control ctrl, String ctrlName, String errorMsgKey, int minNum, int maxNum, ErrorProvider errProvider, ILogger logger)
    {
      // The blank check runs first, so empty input gets the blank message and the range check is
      // skipped. At most one message is shown per call.
      bool result = CheckTextNotBlank(ctrl, ctrlName, errorMsgKey, errProvider, logger);

      if (result && ctrl != null)
      {
        // -1 is the fallback argument handed to StringUtil.ParseInt32. The parsed value must lie
        // within minNum..maxNum inclusive; for example, "15" with range 1..10 fails with {
        // ctrlName, "1", "10" }.
        int iInput = StringUtil.ParseInt32(ctrl.Text, -1);
        if (iInput < minNum || iInput > maxNum)
        {
          result = false;
          ShowErrorProvider(ctrl, "CS_VERR_TEXT_NUM_RANGE", errorMsgKey, errProvider, logger, new String[] { ctrlName, minNum.ToString(), maxNum.ToString() });
        }
      }

      return result;
    }

    /// <summary>
    /// Check whether data of two text controls are the same or not.
    /// </summary>
    public static Boolean CheckPasswordConfirm(Control ctrl, String strConfirm, String ctrlName, String errorMsgKey, ErrorProvider errProvider, ILogger logger)
    {
      bool result = false;

      if (ctrl != null)
      {
        // String.Equals here is ordinal and case-sensitive, so "Abc" and "abc" differ. A null
        // strConfirm never matches.
        if (!ctrl.Text.Equals(strConfirm))
        {
          ShowErrorProvider(ctrl, "CS_VERR_TEXT_PASSWORD_CONFIRM", errorMsgKey, errProvider, logger, new String[] { ctrlName });
        }
        else
        {
          result = true;
        }
      }

      return result;
    }


    /// <summary>
    /// A caller-given errorMsgKey replaces the default key, and keyParams fill that message's
    /// placeholders. The message is logged at Error level. It is then shown on the ErrorProvider if
    /// one is given, or in an ownerless error box otherwise, and the control gets focus last. ctrl
    /// must not be null; every caller checks that first.
    /// </summary>
    private static void ShowErrorProvider(Control ctrl, String defaultMsgKey, String errorMsgKey, ErrorProvider errProvider, ILogger logger, params String[] keyParams)
    {
      String msg;

      if (errorMsgKey == null)
      {
        msg = mI18nUtil.GetString(defaultMsgKey, keyParams);
      }
      else
      {
        msg = mI18nUtil.GetString(errorMsgKey, keyParams);
      }

      msg = StringUtil.RemoveHosKey(msg);

      if (logger != null && logger.IsErrorEnabled)
      {
        logger.Error(msg);
      }

      if (errProvider == null)
      {
        ShowErrorMsgBox(null, msg);
      }
      else
      {
        errProvider.SetError(ctrl, msg);
      }

      ctrl.Focus();
    }

    /// <summary>
    /// Setting SplitterDistance throws when the value doesn't fit the container's current size or
    /// minimum panel sizes. Such exceptions are ignored and the splitter stays where it was.
    /// </summary>
    public static void SetSplitDistance(SplitContainer split, int distance)
    {
      if (split != null)
      {
        try
        {
          split.SplitterDistance = distance;
        }
        catch (Exception) { }
      }
    }

    /// <summary>
    /// Widens the drop-down list to fit the widest item text, never going below the box's own
    /// width. Example: box width 120, longest item measuring 150 px, 12 items and MaxDropDownItems
    /// 8. The list will scroll, so the scroll-bar width is added and the drop-down becomes 150 plus
    /// that width. A null or empty box is left alone.
    /// </summary>
    public static void AdjustDropDownWidth(ComboBox box)
    {
      if (box == null || box.Items.Count == 0)
      {
        return;
      }

      int width = box.Width;

      // The Graphics object is needed only for MeasureString and is disposed before the width is
      // applied.
      Graphics g = box.CreateGraphics();

      Font font = box.Font;

      int vertScrollBarWidth =
      (box.Items.Count > box.MaxDropDownItems)
      ? SystemInformation.VerticalScrollBarWidth : 0;

      int newWidth = 0;
      foreach (object obj in box.Items)
      {
        if (obj != null)
        {
          newWidth = (int)g.MeasureString(obj.ToString(), font).Width + vertScrollBarWidth;
          if (width < newWidth)
          {
            width = newWidth;
          }
        }
      }

      g.Dispose();
      box.DropDownWidth = width;
    }

    public static void SafeComoboxSelecteFirstItem(ComboBox box)
    {
      if (box != null && box.Items.Count > 0)
      {
        box.SelectedIndex = 0;
      }
    }

    /// <summary>
    /// Returns the index of the first item whose text starts with startStr. It returns -1 when
    /// nothing matches, the box is null, or StringUtil.IsStrNull rejects the prefix. StartsWith
    /// here uses the current culture's comparison.
    /// </summary>
    public static int FindComboboxItem(ComboBox box, String startStr)
    {
      if (box == null || StringUtil.IsStrNull(startStr))
      {
        return -1;
      }

      for (int i = 0; i < box.Items.Count; i++)
      {
        if (box.Items[i].ToString().StartsWith(startStr))
        {
          return i;
        }
      }

      return -1;
    }

    /// <summary>
    /// Selects the exact-text match when one is found and returns it; otherwise it returns null and
    /// keeps the current selection.
    /// </summary>
    public static Object SetSelectedItemByText(String text, ComboBox box)
    {
      Object obj = GetItemByText(text, box);
      if (obj != null)
      {
        box.SelectedItem = obj;
      }
      return obj;
    }

    /// <summary>
    /// Compares each item's ToString text exactly and case-sensitively; the first match in list
    /// order is returned.
    /// </summary>
    public static Object GetItemByText(String text, ComboBox box)
    {
      Object obj = null;

      if (StringUtil.IsStrNull(text) || box == null || box.Items.Count == 0)
      {
        return obj;
      }

      foreach (Object tmp in box.Items)
      {
        if (text.Equals(tmp.ToString()))
        {
          obj = tmp;
          break;
        }
      }

      return obj;
    }

  }
}
