/*
 * Provides a dialog for editing a list of ColumnInfo objects: a list box holds the columns and a
 * property grid edits whichever one is selected. Callers set Columns before showing the dialog and
 * read it back after OK. The setter loads copies, so edits made before Cancel leave the caller's
 * objects untouched. Add and Remove change only the list box contents.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CinemaManager
{
    public class DlgColumns : Form
    {
        /// <summary>
        /// Holds the ColumnInfo objects themselves and is the dialog's only store of columns;
        /// Columns reads from and writes to it.
        /// </summary>
        private ListBox listBox = new ListBox();
        private PropertyGrid propertyGrid = new PropertyGrid();

        public DlgColumns()
        {
            Button buttonAdd = new Button();
            Button buttonRemove = new Button();
            Button buttonOk = new Button();
            Button buttonCancel = new Button();

            Text = "Edit Columns";
            buttonAdd.Text = "Add";
            buttonRemove.Text = "Remove";
            buttonOk.Text = "OK";
            buttonCancel.Text = "Cancel";
            buttonOk.DialogResult = DialogResult.OK;
            buttonCancel.DialogResult = DialogResult.Cancel;

            listBox.SetBounds(12, 12, 200, 370);
            propertyGrid.SetBounds(224, 12, 360, 399);
            buttonAdd.SetBounds(12, 388, 75, 23);
            buttonRemove.SetBounds(93, 388, 75, 23);
            buttonOk.SetBounds(428, 424, 75, 23);
            buttonCancel.SetBounds(509, 424, 75, 23);

            listBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            propertyGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            buttonAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonRemove.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            // The grid gets the very object in the list, so grid edits change that item in place.
            listBox.SelectedIndexChanged += delegate { propertyGrid.SelectedObject = listBox.SelectedItem; };
            // show a changed HeaderText in the list
            propertyGrid.PropertyValueChanged += delegate { listBox.Items[listBox.SelectedIndex] = listBox.SelectedItem; };
            // Selecting the new column raises SelectedIndexChanged, which loads it into the grid
            // straight away.
            buttonAdd.Click += delegate { listBox.SelectedIndex = listBox.Items.Add(new ColumnInfo("New Column")); };
            buttonRemove.Click += delegate
            {
                // With nothing selected, Remove does nothing.
                if (listBox.SelectedItem != null)
                    listBox.Items.Remove(listBox.SelectedItem);
            };

            ClientSize = new Size(596, 459);
            Controls.AddRange(new Control[] { listBox, propertyGrid, buttonAdd, buttonRemove, buttonOk, buttonCancel });
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
        }

        public List<ColumnInfo> Columns
        {
            get
            {
                // Builds a new list in display order holding the list box's own objects, so it
                // reflects every grid edit.
                List<ColumnInfo> columns = new List<ColumnInfo>();
                foreach (ColumnInfo ci in listBox.Items)
                    columns.Add(ci);
                return columns;
            }
            set
            {
                // edit copies, so that Cancel leaves the columns as they were
                listBox.Items.Clear();
                // Each copy is made by serialising the column to JSON and parsing it back; a null
                // value throws here.
                foreach (ColumnInfo ci in value)
                    listBox.Items.Add(ColumnInfo.ParseJson(ci.GetJson().ToString()));
            }
        }
    }
}
