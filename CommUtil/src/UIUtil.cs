/*
 * Windows Forms helpers that act directly on the controls passed in. They cover a file picker that
 * writes its choice into a control's text, lookup and selection by item text in combo and list
 * boxes, drop-down width fitting, mouse-wheel suppression, track-bar snapping, and bitmap resizing
 * and rotation. FindIndexInComboItem checks the parallel value list of a ComboBoxWithValues before
 * the display texts, and SetStringToComboBox builds on it. The only shared state is a counter that
 * DisableComboxMouseWheel increments.
 */
namespace CommUtil
{
  using System;
  using System.Windows.Forms;
  using System.Drawing;
  using System.Drawing.Imaging;

  public class UIUtil
  {
    /// <summary>
    /// Incremented once for each ComboBox hooked by DisableComboxMouseWheel; nothing here resets
    /// it.
    /// </summary>
    private static int gComboxCount = 0;
    /// <summary>
    /// Opens the dialog at the control's current text and writes the chosen path back only on OK.
    /// CheckFileExists stops the user from picking a file that does not exist.
    /// </summary>
    public static void CommonOpenFile( Control ctrl )
    {
      OpenFileDialog openFileDlg = new OpenFileDialog();

      if (ctrl.Text != null)
        openFileDlg.FileName = ctrl.Text;
      openFileDlg.RestoreDirectory = true;
      openFileDlg.CheckFileExists = true;
      if ( openFileDlg.ShowDialog() == DialogResult.OK )
      {
        ctrl.Text = openFileDlg.FileName;
      }
      openFileDlg.Dispose();
    }

    /// <summary>
    /// Returns the first item whose ToString matches text exactly, with case counting. Returns -1
    /// when nothing matches, the box is null or text is empty. The ListBox overload below works the
    /// same way.
    /// </summary>
    public static int GetItemIndex(ComboBox box, String text)
    { 
      int result = -1;

      if ( box == null || StringUtil.IsStrNull(text) )
        return result;

      for (int i=0;i<box.Items.Count;i++)
      {
        if (text.Equals(box.Items[i].ToString()) )
        {
          result = i;
          break;
        }
      }

      return result;
    }

    public static int GetItemIndex( ListBox box, String text )
    {
      int result = -1;

      if ( box == null || StringUtil.IsStrNull( text ) )
        return result;

      for ( int i = 0; i < box.Items.Count; i++ )
      {
        if ( text.Equals( box.Items[i].ToString() ) )
        {
          result = i;
          break;
        }
      }

      return result;
    }

    /// <summary>
    /// 計算 comboBox width，長度不足 box.Width 時會補長
    /// </summary>
    /// <param name="box"></param>
    public static void ReCalculateComboWidth( ComboBox box )
    {
      int maxWidth = 0;

      if ( box == null )
        return;

      Graphics g = box.CreateGraphics();

      foreach ( Object item in box.Items )
      {
        SizeF size = g.MeasureString( item.ToString(), box.Font );
        if ( maxWidth < size.Width )
          maxWidth = ( int ) size.Width;
      }

      // Keeps the drop-down at least as wide as the box itself, so it can only grow beyond the
      // control.
      g.Dispose();
      if ( maxWidth < box.Width )
        maxWidth = box.Width;

      box.DropDownWidth = maxWidth;
    }

    /// <summary>
    /// Stretches the whole image to width by height without keeping its aspect ratio. The caller
    /// owns the returned bitmap.
    /// </summary>
    public static Bitmap GetResizedImage( Image srcImg, int width, int height )
    {
      Bitmap retImage = new Bitmap( width, height );
      using ( System.Drawing.Graphics g = System.Drawing.Graphics.FromImage( retImage ) )
      {
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
        g.DrawImage( srcImg, new Rectangle( 0, 0, width, height ) );
      }

      return retImage;
    }
    /// <summary>
    /// 旋轉圖片
    /// </summary>
    /// <param name="img"></param>
    /// <param name="rotationAngle"></param>
    /// <returns></returns>
    public static Image RotateImage( Image img, float rotationAngle )
    {
      // 拿到圖像的寬度和高度
      int picwidth = img.Width;
      int picheight = img.Height;

      // 擷取圖片中最大的一個邊，如果高度大於寬度，那麼寬度設定為高度
      if ( picwidth > picheight )
        picheight = picwidth;
      else
        picwidth = picheight;

      // 創建一個正方形的Bitmap物件，邊的大小為pic中最大的一條邊，這樣可以包容旋轉之後的圖片
      Bitmap bmp = new Bitmap( picwidth, picheight );

      // 從bmp創建Graphics物件，為了後面的旋轉
      Graphics g = System.Drawing.Graphics.FromImage( bmp );

      // 設定一下座標，讓原點正好是正方形的中心
      g.TranslateTransform( ( float ) bmp.Width / 2, ( float ) bmp.Height / 2 );
      // 執行旋轉
      g.RotateTransform( rotationAngle );
      // 復位座標
      g.TranslateTransform( -( float ) bmp.Width / 2, -( float ) bmp.Height / 2 );

      //設定高畫質，插值法
      g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
      // 在新的bmp中畫上原始的圖片
      g.DrawImage( img, new Point( ( picwidth - img.Width ) / 2, ( picheight - img.Height ) / 2 ) );
      //釋放物件
      g.Dispose();
      // The square bitmap is new and owned by the caller. A 100 by 50 image yields a 100 by 100
      // canvas with the picture centred.
      return bmp;
    }

    /// <summary>
    /// For a ComboBoxWithValues the value list is searched first, and the display texts only if no
    /// value matches. Both searches are exact and case-sensitive. The result is -1 on no match, a
    /// null box or empty text.
    /// </summary>
    public static int FindIndexInComboItem(ComboBox cmbBox, String txt)
    {
      int index = -1;

      if (cmbBox == null || StringUtil.IsStrNull( txt ))
        return index;

      ToolKit.ComboBoxWithValues valCmb = cmbBox as ToolKit.ComboBoxWithValues;

      if ( valCmb != null )
      {
        for ( int i = 0; i < valCmb.ItemsValue.Count; i++ )
        {
          if ( txt.Equals( valCmb.ItemsValue[i].ToString() ) )
          {
            index = i;
            break;
          }
        }
      }

      if ( index < 0 )
      {
        for ( int i = 0; i < cmbBox.Items.Count; i++ )
        {
          if ( txt.Equals( cmbBox.Items[i].ToString() ) )
          {
            index = i;
            break;
          }
        }
      }

      return index;
    }

    public static void SetStringToComboBox(ComboBox cmbBox, String txt)
    {
      int index = FindIndexInComboItem( cmbBox, txt );
      // When nothing matches, the current selection is left unchanged.
      if (index >= 0)
      {
        cmbBox.SelectedIndex = index;
      }
    }

    /// <summary>
    /// Walks the control tree recursively and hooks every ComboBox it finds, so call it after the
    /// child controls exist. A box that is hooked twice gets two handlers.
    /// </summary>
    public static void DisableComboxMouseWheel( Control ctrl )
    {
      ComboBox box = ctrl as ComboBox;
      if ( box != null )
      {
        box.MouseWheel += Box_MouseWheel;
        gComboxCount++;
      }

      if ( ctrl.Controls != null && ctrl.Controls.Count > 0 )
      {
        foreach ( Object item in ctrl.Controls )
        {
          DisableComboxMouseWheel( item as Control );
        }
      }
    }
    /// <summary>
    /// Marking the wheel event as handled stops the combo box from changing its selection while the
    /// user scrolls. Windows Forms raises MouseWheel with HandledMouseEventArgs, which is why the
    /// cast holds.
    /// </summary>
    private static void Box_MouseWheel( object sender, MouseEventArgs e )
    {
      ( ( HandledMouseEventArgs ) e ).Handled = true;
    }

    public static void FixTrackerBarInterval(TrackBar bar)
    {
      if (bar == null || bar.TickFrequency <= 0)
        return;

      // Snaps Value to the nearest multiple of TickFrequency: with frequency 5, 7 becomes 5 and 8
      // becomes 10. Math.Round rounds halves to even, so with frequency 2 a value of 5 becomes 4.
      // A multiple past either end is held at that end.
      int intervalVal = Convert.ToInt32(Math.Round(bar.Value * 1.0 / bar.TickFrequency));
      bar.Value = Math.Min(bar.Maximum, Math.Max(bar.Minimum, bar.TickFrequency * intervalVal));
    }
  }
}
