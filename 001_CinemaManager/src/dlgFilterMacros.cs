/*
 * Lets the user tick which MacroInfo items are visible in a checked list. Callers add each macro
 * with AddItem and its starting check state, show the dialog, then call GetItems. GetItems writes
 * each box's check state back into its MacroInfo.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CinemaManager
{
    public class dlgFilterMacros : Form
    {
        private CheckedListBox checkedListBox = new CheckedListBox();

        public dlgFilterMacros()
        {
            Button buttonOk = new Button();
            Button buttonCancel = new Button();

            Text = "Select Visible Macros";
            buttonOk.Text = "OK";
            buttonCancel.Text = "Cancel";
            buttonOk.DialogResult = DialogResult.OK;
            buttonCancel.DialogResult = DialogResult.Cancel;

            checkedListBox.SetBounds(12, 12, 372, 304);
            // One click toggles a box, instead of a first click that only selects the row.
            checkedListBox.CheckOnClick = true;
            buttonOk.SetBounds(228, 328, 75, 23);
            buttonCancel.SetBounds(309, 328, 75, 23);

            checkedListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            ClientSize = new Size(396, 363);
            Controls.AddRange(new Control[] { checkedListBox, buttonOk, buttonCancel });
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
        }

        public void AddItem(MacroInfo item, bool isChecked)
        {
            // The item object itself is stored, and the list shows its ToString text.
            checkedListBox.Items.Add(item, isChecked);
        }

        public List<MacroInfo> GetItems()
        {
            List<MacroInfo> items = new List<MacroInfo>();
            for (int i = 0; i < checkedListBox.Items.Count; i++)
            {
                // These are the same objects passed to AddItem, so setting Checked changes the
                // caller's instances, whatever the dialog result was.
                MacroInfo mi = (MacroInfo)checkedListBox.Items[i];
                mi.Checked = checkedListBox.GetItemChecked(i);
                items.Add(mi);
            }
            return items;
        }
    }
}
