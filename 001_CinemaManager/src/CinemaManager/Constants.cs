/*
 * Builds the per-user folder paths under the Personal (Documents) folder and creates them. It then
 * moves files from an older sibling folder into the new tree and deletes an old Start-menu
 * shortcut. All of this runs once, in the static constructor, on first use of the class. Migration
 * errors are logged and swallowed.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace CinemaManager
{
  internal class Constants
  {
    public static String EVENT_MANAGER_DIRECTORY;
    public static String SOUNDS_DIRECTORY;
    public static String USER_DIRECTORY;
    public static String LOGS_DIRECTORY;

    /// <summary>
    /// Each path derives from the one before, so the assignment order matters, and the folders are
    /// created before migration moves files into them.
    /// </summary>
    static Constants()
    {
      EVENT_MANAGER_DIRECTORY = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"EVRARIA\Event Manager");
      SOUNDS_DIRECTORY = Path.Combine(EVENT_MANAGER_DIRECTORY, @"Sounds");
      USER_DIRECTORY = Path.Combine(EVENT_MANAGER_DIRECTORY, @"User Files");
      LOGS_DIRECTORY = Path.Combine(USER_DIRECTORY, @"Logs");

      EnsureExists(SOUNDS_DIRECTORY);
      EnsureExists(USER_DIRECTORY);
      EnsureExists(LOGS_DIRECTORY);

      try
      {
        String oldLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"EVRARIA\Cinema Manager");

        if (Directory.Exists(oldLocation))
        {
          // The listing is recursive so nested files keep their relative path: the old root plus
          // its separator is stripped, e.g. old\a\b.txt becomes a\b.txt under the new directory.
          FileInfo[] fileinfo = new DirectoryInfo(oldLocation).GetFiles("*.*", SearchOption.AllDirectories);

          foreach (FileInfo file in fileinfo)
          {
            String newFileName = Path.Combine(EVENT_MANAGER_DIRECTORY, file.FullName.Remove(0, oldLocation.Length + 1));

            // A file already at the destination wins; the old copy is deleted rather than
            // overwriting it.
            if (!File.Exists(newFileName))
            {
              Directory.CreateDirectory(Path.GetDirectoryName(newFileName));
              File.Move(file.FullName, newFileName);
            }
            else
            {
              File.Delete(file.FullName);
            }
          }

          // The recursive delete also removes any now-empty subfolders left behind by the moves.
          Directory.Delete(oldLocation, true); // _you_better_know_what_you_are_doing_!
        }
      }
      catch (Exception ex)
      {
        // Logged and swallowed so a failed migration does not stop the static constructor and the
        // paths stay usable.
        FileLogger.Error(null, ex.ToString());
      }

      try
      {
        String _olddir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), @"EVRARIA\Cinema Manager");
        String _oldshortcut = Path.Combine(_olddir, @"Cinema Manager.lnk");

        // Directory.Delete without recursion throws if the folder still holds other entries; the
        // catch below logs that.
        if (File.Exists(_oldshortcut))
        {
          File.Delete(_oldshortcut);
          Directory.Delete(_olddir);
        }
      }
      catch (Exception ex)
      {
        FileLogger.Error(null, ex.ToString());
      }
    }

    private static void EnsureExists(String path)
    {
      // Walks up to the highest missing folder whose parent exists, creates it, and repeats; e.g.
      // with only the root present and path a\b\c, it creates a, then a\b, then a\b\c.
      while (!Directory.Exists(path))
      {
        DirectoryInfo directoryInfo = new DirectoryInfo(path);

        while (!directoryInfo.Parent.Exists)
        {
          directoryInfo = directoryInfo.Parent;
        }

        directoryInfo.Create();
      }
    }
  }
}
