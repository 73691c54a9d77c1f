/*
 * A bar control that animates each change of its value. It shows a value from -1 to 1 around a
 * centre line, or from 0 to 1 from the left edge. Setting Percentage clamps the value; when the
 * value changes, PrepareDisplay computes the new pixel range from the current Width, queues
 * FadeStepCount intermediate rectangles between the old and new ranges, and starts the timer. Each
 * tick brightens the queued rectangles and drops expired ones. OnPaint draws the queue while it is
 * non-empty, and afterwards the settled range in ForeColor.
 */
namespace CommUtil.ToolKit
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Windows.Forms;

  public class FadeValueBar : UserControl
  {
    /// <summary>
    /// Pixel range last computed by PrepareDisplay, which is the target of any running fade; both
    /// values start at 0.
    /// </summary>
    private int mNowPosStart;
    private int mNowPosEnd;
    private Pen mMiddleMarkPen;
    private Pen mValueMarkPen;

    private double mPercentage;
    private double mLastPercentage;

    private System.ComponentModel.IContainer components;
    private Timer mTimer;

    /// <summary>
    /// Pending fade rectangles. PrepareDisplay appends to the list and each timer tick removes
    /// entries, so quick successive changes queue up together.
    /// </summary>
    private List<FadeInfoObj> mFadeList = new List<FadeInfoObj>();

    public FadeValueBar()
    {
      FadeStepCount = 5;
      IsSupportNegative = true;
      // This leaves the stored 0 unchanged, so PrepareDisplay, which needs mTimer, does not run
      // before InitializeComponent creates the timer.
      Percentage = 0;
      mMiddleMarkPen = new Pen( Color.FromArgb( 200, 0x8B, 0, 0 ) );
      mValueMarkPen = new Pen( Color.FromArgb( 200, 0xFF, 0, 0 ) );
      InitializeComponent();
    }

    public double Percentage
    {
      get { return mPercentage; }
      set
      {
        mLastPercentage = mPercentage;
        mPercentage = value;
        if ( IsSupportNegative )
        {
          if ( mPercentage < -1 )
          {
            mPercentage = -1;
          }
          else if ( mPercentage > 1 )
          {
            mPercentage = 1;
          }
        }
        else
        {
          if ( mPercentage < 0 )
          {
            mPercentage = 0;
          }
          else if ( mPercentage > 1 )
          {
            mPercentage = 1;
          }
        }
        // Redraws only when the clamped value differs: setting 2 while the value is already 1 does
        // nothing.
        if ( mLastPercentage != mPercentage )
          PrepareDisplay();
      }
    }

    public Int32 FadeStepCount { get; set; }

    public bool IsSupportNegative { get; set; }

    /// <summary>
    /// 統一由這裡計算位置並準備淡化資料
    /// </summary>
    private void PrepareDisplay()
    {
      int newStartPos = 0;
      int newEndPos = 0;
      int fadeCount = FadeStepCount;
      int fullWidth = this.Width;

      // With FadeStepCount 0 the change is not animated: the new range is drawn in one step.
      if ( fadeCount == 0 )
        fadeCount = 1;

      int distance = mNowPosEnd - mNowPosStart;

      int middle = 0;
      if ( IsSupportNegative )
      {
        middle = fullWidth / 2;
        // Each unit of value covers half the width. At Width 170, 0.5 gives 42, so the bar spans
        // 85 to 127; -0.5 gives -42, so it spans 43 to 85.
        int tmpVal = ( int ) ( mPercentage / 2 * fullWidth );
        if ( mPercentage > 0 )
        {
          newStartPos = middle;
          newEndPos = tmpVal + middle;
        }
        else if ( mPercentage < 0 )
        {
          newStartPos = tmpVal + middle;
          newEndPos = middle;
        }
        else
        {
          newStartPos = middle;
          newEndPos = middle;
        }
      }
      else
      {
        newEndPos = ( int ) ( mPercentage * fullWidth );
      }

      //此趨勢為了 start & end 方向相同(變大 or 變小)
      double distance_step = ( newEndPos - newStartPos - distance ) * 1.0 / fadeCount;
      double cur_dist = distance;

      // Start and length each move by an equal share per step. Moving from 85..85 to 85..127 over
      // 5 steps, the length grows by 8.4 pixels each time, and the last step ends at about the new
      // range.
      double startToMid = ( newStartPos - mNowPosStart ) * 1.0 / fadeCount;
      double curStart = mNowPosStart;

      for ( int i = 0; i < fadeCount; i++ )
      {
        FadeInfoObj fadeObj = new FadeInfoObj();
        curStart += startToMid;
        cur_dist += distance_step;
        fadeObj.StartPos = ( int ) curStart;
        fadeObj.EndPos = ( int ) ( curStart + cur_dist );
        // Later steps, nearer the new range, live longer; with 5 steps they live for 1 to 5 ticks.
        fadeObj.TimeToLive = i + 1;
        mFadeList.Add( fadeObj );
      }

      mNowPosStart = newStartPos;
      mNowPosEnd = newEndPos;
      mTimer.Start();
    }

    protected override void OnPaint( PaintEventArgs e )
    {
      // Until the first tick sets FillColor, queued rectangles hold Color.Empty and draw
      // transparent.
      if ( mFadeList.Count > 0 )
      {
        foreach ( var fadeObj in mFadeList )
        {
          var valRect = new System.Drawing.Rectangle( fadeObj.StartPos, 0, fadeObj.EndPos - fadeObj.StartPos, this.Height );
          using ( SolidBrush brush = new SolidBrush( fadeObj.FillColor ) )
            e.Graphics.FillRectangle( brush, valRect );
        }
      }
      else
      {
        var valRect = new System.Drawing.Rectangle( mNowPosStart, 0, mNowPosEnd - mNowPosStart, this.Height );
        using ( SolidBrush brush = new SolidBrush( this.ForeColor ) )
          e.Graphics.FillRectangle( brush, valRect );
      }

      if ( IsSupportNegative )
      {
        int middle = this.Width / 2;
        e.Graphics.DrawLine( mMiddleMarkPen, middle, 0, middle, this.Height );
        // The value marker sits at the outer edge of the bar: at its start when the value is
        // negative, otherwise at its end.
        if ( Percentage < 0 )
        {
          e.Graphics.DrawLine( mValueMarkPen, mNowPosStart, 0, mNowPosStart, this.Height );
        }
        else
        {
          e.Graphics.DrawLine( mValueMarkPen, mNowPosEnd, 0, mNowPosEnd, this.Height );
        }
      }
      else
      {
        e.Graphics.DrawLine( mValueMarkPen, mNowPosEnd, 0, mNowPosEnd, this.Height );
      }

      base.OnPaint( e );
    }

    private void mTimer_Tick( object sender, EventArgs e )
    {
      if ( mFadeList.Count > 0 )
      {
        int listCount = mFadeList.Count;
        Color c = this.ForeColor;
        int alpha = 0;
        for ( int i = listCount - 1; i >= 0; i-- )
        {
          FadeInfoObj fadeObj = mFadeList[i];
          // Alpha is 255 divided by the ticks left, so a five-tick step is drawn at 51, 63, 85 and
          // 127. It is removed on the tick that would give it 255, so that value is never drawn.
          alpha = ( 255 ) / ( fadeObj.TimeToLive );
          fadeObj.TimeToLive--;
          if ( fadeObj.TimeToLive <= 0 )
          {
            mFadeList.RemoveAt( i );
          }
          fadeObj.FillColor = Color.FromArgb( alpha, c.R, c.G, c.B );
        }
      }

      // Once the queue is empty the timer stops, and the next paint shows the settled range in
      // ForeColor.
      if ( mFadeList.Count == 0 )
      {
        mTimer.Stop();
      }
      this.Invalidate();
    }

    protected override void Dispose( bool disposing )
    {
      if ( disposing && components != null )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.mTimer = new System.Windows.Forms.Timer( this.components );
      this.SuspendLayout();
      // 
      // mTimer
      // 
      this.mTimer.Tick += new System.EventHandler( this.mTimer_Tick );
      // 
      // FadeValueBar
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.DoubleBuffered = true;
      this.Name = "FadeValueBar";
      this.Size = new System.Drawing.Size( 170, 36 );
      this.ResumeLayout( false );
    }


    private class FadeInfoObj
    {
      public int StartPos;
      public int EndPos;
      public Color FillColor;
      public int TimeToLive;
    }
  }
}
