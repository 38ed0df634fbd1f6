/*
 * Draws a text cell as one slice of a block merged across columns LeftColumn through RightColumn
 * of its row. Every cell in the block fills its own bounds with a dark gray, or the highlight
 * color when selected, and draws the left column's value in white. The text rectangle is shifted
 * left and widened to the whole block, so every slice places the same centered text at the same
 * spot. LeftColumn and RightColumn must be set on each cell of the block, and both start at 0.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CinemaManager
{
   public class HMergedCell : DataGridViewTextBoxCell 
   {
      private int m_nLeftColumn = 0;
	  public int LeftColumn
	  {
		  get {return m_nLeftColumn;}
		  set {m_nLeftColumn = value;}
	  }
      private int m_nRightColumn = 0;
	  public int RightColumn
	  {
		  get {return m_nRightColumn;}
		  set {m_nRightColumn = value;}
	  }

	  public HMergedCell() 
	  {
		  
	  }
	  
	   /// <summary>
	   /// Example: with a block over columns 2 to 4, each 100 pixels wide, the cell in column 3
	   /// gets nWidth 300 and nSumWidth 100. Its text rectangle then starts 100 pixels left of its
	   /// own edge, at the left edge of column 2, and spans 300 pixels.
	   /// </summary>
	   protected override void Paint(Graphics graphics, Rectangle clipBounds,
		   Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, 
           object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
	  {
          try
          {
              using (Brush brush = new System.Drawing.SolidBrush((cellState & DataGridViewElementStates.Selected) != 0 ? SystemColors.Highlight : ColorTranslator.FromHtml("#404040")))
                  graphics.FillRectangle(brush, cellBounds);
              graphics.DrawLine(SystemPens.ControlDark,
                  cellBounds.Left, cellBounds.Bottom - 1, cellBounds.Right, cellBounds.Bottom - 1);
              // The right border is drawn only on the last column of the block, so no vertical
              // lines appear inside the merged area.
              if (this.ColumnIndex == m_nRightColumn)
                  graphics.DrawLine(SystemPens.ControlDark,
                      cellBounds.Right - 1, cellBounds.Top, cellBounds.Right - 1, cellBounds.Bottom);

              RectangleF rc = RectangleF.Empty;

              StringFormat sf = new StringFormat();
              sf.Alignment = StringAlignment.Center;
              sf.LineAlignment = StringAlignment.Center;
              sf.Trimming = StringTrimming.EllipsisCharacter;



              int nWidth = 0;

              for (int i = m_nLeftColumn; i <= m_nRightColumn; i++)

                  nWidth = nWidth + this.OwningRow.Cells[i].Size.Width;

              int nSumWidth = 0;

              for (int i = m_nLeftColumn; i < this.ColumnIndex; i++) nSumWidth = nSumWidth + this.OwningRow.Cells[i].Size.Width;

              // When the left column's value is null, only the background and border lines are
              // painted.
              if (this.OwningRow.Cells[m_nLeftColumn].Value != null)
              {
                  string cellText = this.OwningRow.Cells[m_nLeftColumn].Value.ToString();

                  rc = new RectangleF(cellBounds.Left - nSumWidth, cellBounds.Top, nWidth, cellBounds.Height);

                  graphics.DrawString(cellText, this.DataGridView.DefaultCellStyle.Font, Brushes.White, rc, sf);
              }
              sf.Dispose();

          }
          catch (Exception err)
          {
              // Errors such as a column index outside the row are logged and not rethrown, so one
              // bad cell does not break grid painting.
              string message = string.Format("Exception: {0} \n\nStack: {1}", err.Message, err.StackTrace);
              FileLogger.Error(null, message);
          }
      }
   }
}
