/*
 * Builds a fixed-size About dialog entirely in code. It shows the product name from assembly
 * metadata and the entry assembly's version, with a single OK button that closes it.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace CinemaManager
{
    public class AboutBox1 : Form
    {
        public AboutBox1()
        {
            Label labelProduct = new Label();
            Label labelVersion = new Label();
            Button buttonOk = new Button();

            // The product name comes from the executing assembly's AssemblyProductAttribute, and
            // element 0 is taken unchecked, so the assembly must carry that attribute.
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            string product = ((AssemblyProductAttribute)attributes[0]).Product;

            Text = "About " + product;
            labelProduct.Text = "EVRARIA " + product;
            // The version is read from the entry assembly, which need not be the assembly the
            // product name came from.
            labelVersion.Text = "Version: " + Assembly.GetEntryAssembly().GetName().Version;
            buttonOk.Text = "OK";
            buttonOk.DialogResult = DialogResult.OK;

            labelProduct.SetBounds(12, 20, 270, 13);
            labelVersion.SetBounds(12, 42, 270, 13);
            buttonOk.SetBounds(207, 72, 75, 23);

            labelProduct.AutoSize = true;
            labelVersion.AutoSize = true;

            ClientSize = new Size(294, 107);
            Controls.AddRange(new Control[] { labelProduct, labelVersion, buttonOk });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            AcceptButton = buttonOk;
            // Enter and Escape both press OK, so the dialog always closes with DialogResult.OK.
            CancelButton = buttonOk;
        }
    }
}
