/*
 * A grid text cell that, when given a value, highlights its background and can play a sound, then
 * uses a one-second Windows Forms timer to flash and later clear both. The Value setter sets the
 * colour and expiry deadlines under a lock, and it starts the sound and timer only when no timer
 * is running. timer_Tick toggles the flash and checks both deadlines, and it drops the timer once
 * both have passed. Paint draws from the current back colour. Settings come from the assigned
 * ColumnInfo; without one, the cell shows pale green for 10 seconds with no sound.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Media;
using System.IO;

namespace CinemaManager
{
  public class FlashUpdateCell: DataGridViewTextBoxCell
  {
    private ColumnInfo _columnInfo = null;

    public ColumnInfo ColumnInfo
    {
      get { return _columnInfo; }
      set { _columnInfo = value; }
    }

    /// <summary>
    /// Hides rather than overrides the base Value, so assignments made through a DataGridViewCell
    /// reference set the base property and start no highlight.
    /// </summary>
    public object Value
    {
      get
      {
        return base.Value;
      }
      set
      {
        base.Value = value;

        lock (_lock)
        {
          // Every assignment resets the colour and its deadline even while a timer runs, so a new
          // value extends an active highlight.
          _backColor = _columnInfo == null ? Color.PaleGreen : _columnInfo.Color;

          if (_columnInfo != null && _columnInfo.AcknowledgementRequired)
          {
            // MaxValue never passes, so the highlight lasts until Expire is called.
            _expireColor = DateTime.MaxValue;
          }
          else
          {
            _expireColor = DateTime.Now.AddSeconds(_columnInfo == null ? 10 : _columnInfo.ColorDuration);
          }

          // A value set while a timer already exists updates the colour and deadline but starts no
          // new sound.
          if (timer == null)
          {
            // Sound plays only for a non-empty string value whose sound file exists; a non-string
            // value makes this cast throw.
            if (value != null && ((string)value).Length > 0 &&
              _columnInfo != null && _columnInfo.Sound != null && File.Exists(_columnInfo.Sound))
            {
              try
              {
                if (_columnInfo != null && _columnInfo.AcknowledgementRequired)
                {
                  _expireSound = DateTime.MaxValue;
                }
                else
                {
                  _expireSound = DateTime.Now.AddSeconds(_columnInfo == null ? 10 : _columnInfo.SoundDuration);
                }

                _soundPlayer = new SoundPlayer();
                _soundPlayer.SoundLocation = _columnInfo.Sound;
                if (_columnInfo.LoopSound)
                {
                  _soundPlayer.PlayLooping();
                }
                else
                {
                  _soundPlayer.Play();
                }
              }
              catch (Exception ex)
              {
                string message = String.Format("Exception: {0} \n\nStack: {1}", ex.Message, ex.StackTrace);
                FileLogger.Error(null, message);
              }
            }

            // The Windows Forms timer ticks on the UI thread every 1000 ms; e.g. ColorDuration 5
            // clears the colour after about five ticks.
            timer = new Timer();
            timer.Interval = 1000;
            timer.Tick += new System.EventHandler(timer_Tick);

            timer.Start();

            // paint flashed state
            this.DataGridView.Refresh();
          }
        }
      }
    }

    /// <summary>
    /// Moving both deadlines to MinValue makes the next tick clear the colour, stop the sound and
    /// stop the timer.
    /// </summary>
    public void Expire()
    {
      _expireColor = _expireSound = DateTime.MinValue;
    }

    /// <summary>
    /// Null means no highlight, and Paint then falls back to the row or selection colour.
    /// </summary>
    private Color? _backColor = null;

    private DateTime _expireColor = DateTime.MinValue;
    private DateTime _expireSound = DateTime.MinValue;

    private SoundPlayer _soundPlayer;


    private void timer_Tick(object sender, EventArgs e)
    {
      bool _invalidateCached = false;
      // In flash mode each tick alternates between the column colour and none, giving a one-second
      // on/off blink.
      if (_columnInfo != null && _columnInfo.BackgroundState == ColumnInfo.ColorState.Flash)
      {
        if (_backColor.HasValue)
          _backColor = null;
        else
          _backColor = _columnInfo.Color;

        _invalidateCached = true;
      }

      // This check comes after the toggle, so an expired highlight always ends cleared rather than
      // left on.
      if (DateTime.Now > _expireColor)
      {
        lock (_lock)
        {
          _backColor = null;
          _invalidateCached = true;
        }
      }

      if (DateTime.Now > _expireSound)
      {
        lock (_lock)
        {
          if (_soundPlayer != null)
          {
            _soundPlayer.Stop();
            _soundPlayer = null;
          }
        }
      }

      // The timer stops only after both deadlines pass, so a longer sound keeps it ticking after
      // the colour clears; nulling it lets the next Value start a new cycle.
      if (DateTime.Now > _expireColor && DateTime.Now > _expireSound)
      {
        lock (_lock)
        {
          timer.Stop();
          timer = null;
        }
      }

      // DataGridView is null once the cell leaves its grid, and the refresh runs only when the
      // background changed.
      if (_invalidateCached && this.DataGridView != null)
      {
        this.DataGridView.Refresh();
      }
    }

    private Timer timer = null;

    private Object _lock = new Object();

    protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
    {
      try
      {
#region Paint Worker

        // Even rows use the default back colour and odd rows the alternating one; selection
        // overrides that, and a highlight overrides both.
        Color activeColor = (rowIndex % 2) == 0 ? this.DataGridView.DefaultCellStyle.BackColor : this.DataGridView.AlternatingRowsDefaultCellStyle.BackColor;

        if ((cellState & DataGridViewElementStates.Selected) != 0)
        {
          activeColor = SystemColors.Highlight;
        }

        if (_backColor != null)
        {
          activeColor = (Color)_backColor;
        }

        using (Brush activeBrush = new SolidBrush(activeColor))
        {
          graphics.FillRectangle(activeBrush, cellBounds);
        }

        graphics.DrawLine(
          SystemPens.ControlDark,
          cellBounds.Right - 1,
          cellBounds.Top,
          cellBounds.Right - 1,
          cellBounds.Bottom);

        RectangleF valueBox = RectangleF.Empty;
        StringFormat format = new StringFormat();
        format.Alignment = StringAlignment.Center;
        format.LineAlignment = StringAlignment.Center;
        format.Trimming = StringTrimming.EllipsisCharacter;

        // The text is drawn centred with ellipsis trimming, and it is white only on a selected
        // cell without a highlight.
        string _flashText = Value.ToString();

        valueBox = new RectangleF(cellBounds.Left, cellBounds.Top, cellBounds.Width, cellBounds.Height);

        graphics.DrawString(
          _flashText,
          this.DataGridView.DefaultCellStyle.Font,
          _backColor == null && (cellState & DataGridViewElementStates.Selected) != 0 ? Brushes.White : Brushes.Black,
          valueBox,
          format);
        format.Dispose();

#endregion Paint Worker
      }
      catch (Exception ex)
      {
        // Paint errors, such as a null Value throwing on ToString, are traced and swallowed so the
        // rest of the grid still paints.
        System.Diagnostics.Trace.WriteLine(ex.ToString());
      }
    }
  }
}
