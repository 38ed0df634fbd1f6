using System.Windows.Forms;
using System.Drawing;

namespace CinemaManager
{
  class CustomDataGridView : DataGridView
  {
    protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
    {
      e.CellStyle.BackColor = ColorTranslator.FromHtml("#C5D9F1");
      base.OnCellFormatting(e);
    }

    protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
    {
      e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(30, 30, 30)), e.CellBounds.Left, e.CellBounds.Top, 3, 3);
    }
  }
}
