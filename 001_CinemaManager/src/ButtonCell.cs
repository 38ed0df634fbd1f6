/*
 * A DataGridView button cell whose SetColor switches it to popup flat style and fills its
 * background with the given color.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CinemaManager
{
    public class ButtonCell : DataGridViewButtonCell
    {
        private Color _color;

      public ButtonCell() 
      {
      }

      public void SetColor(Color c) 
      {
         FlatStyle = System.Windows.Forms.FlatStyle.Popup;
         Style.BackColor = c;
         _color = c; 

      }
   }
}
