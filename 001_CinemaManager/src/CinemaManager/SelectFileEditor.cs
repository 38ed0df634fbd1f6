/*
 * A property-grid editor that lets the user pick a file, starting in the sounds directory, copies
 * it there (creating the directory if it is absent) and returns the path of that copy. A missing
 * editor service, a cancelled dialog or a failed copy returns the old value unchanged.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.IO;

namespace CinemaManager
{
  class SelectFileEditor : UITypeEditor
  {
    public override UITypeEditorEditStyle	GetEditStyle(ITypeDescriptorContext	context) 
    {
	    return UITypeEditorEditStyle.Modal;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) 
    {
      var soundsDir = Constants.SOUNDS_DIRECTORY;

      var es = (IWindowsFormsEditorService) provider.GetService(typeof(IWindowsFormsEditorService));

      if (es != null) {
        var ofd = new OpenFileDialog();
        ofd.InitialDirectory = Constants.SOUNDS_DIRECTORY;

        if (ofd.ShowDialog() == DialogResult.OK)	{
          FileInfo fileInfo = new FileInfo(ofd.FileName);

          try
          {
            if (!new DirectoryInfo(soundsDir).Exists) {
              new DirectoryInfo(soundsDir).Create();
            }

            // The copy is skipped only when the chosen file's folder text exactly equals the
            // sounds path. Passing true lets the copy overwrite a file of the same name there.
            if (!soundsDir.Equals(fileInfo.DirectoryName)) {
              fileInfo.CopyTo(Path.Combine(soundsDir, fileInfo.Name), true);
            }
          }
          catch (Exception e)
          {
            string msg = String.Format("Exception: {0} \n\nStack: {1}", e.Message, e.StackTrace);
            FileLogger.Error(null, msg);
            return value;   // the sound was not copied: keep the one set before
          }

	        return Path.Combine(soundsDir, fileInfo.Name);
        }
      }

      return value;
    }
  }
}
