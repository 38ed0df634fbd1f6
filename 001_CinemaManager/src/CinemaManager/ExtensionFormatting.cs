/*
 * A grid that colours each cell light blue and paints a dark 3-by-3 pixel square over its top-left
 * corner.
 */
using System.Windows.Forms;
using System.Drawing;

namespace CinemaManager
{
  class CustomDataGridView : DataGridView
  {
    protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
    {
      // This is set before the base call, which raises CellFormatting, so event handlers can still
      // replace the colour.
      e.CellStyle.BackColor = ColorTranslator.FromHtml("#C5D9F1");
      base.OnCellFormatting(e);
    }

    protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
    {
      base.OnCellPainting(e);
      e.Paint(e.ClipBounds, DataGridViewPaintParts.All);   // the cell first, then the mark over it
      using (Brush brush = new SolidBrush(Color.FromArgb(30, 30, 30)))
        e.Graphics.FillRectangle(brush, e.CellBounds.Left, e.CellBounds.Top, 3, 3);
      e.Handled = true;
    }
  }
}
