/*
 * Writes messages to the Windows Application event log under a source named after the entry
 * assembly. It registers that source on first use, and it returns without writing when there is no
 * entry assembly or the process user is not an Administrator.
 */
using System.Diagnostics;
using System.Reflection;
using System.Security;
using System.Security.Principal;

public class EventViewer
{
    private static bool IsAnAdministrator()
    {
        WindowsIdentity identity = WindowsIdentity.GetCurrent();

        WindowsPrincipal principal = new WindowsPrincipal(identity);

        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }

    public static void Log(string message)
    {
        Log(message, EventLogEntryType.Information);
    }

    public static void Log(string message, EventLogEntryType type)
    {
        try
        {
            if (Assembly.GetEntryAssembly() == null) return;

            string _sourceName = Assembly.GetEntryAssembly().GetName().Name;

            string _logName = "Application";

            // Creating an event source needs administrator rights, so the role check comes before
            // the source lookup and creation.
            if (!IsAnAdministrator()) return;

            if (!EventLog.SourceExists(_sourceName)) EventLog.CreateEventSource(_sourceName, _logName);

            EventLog.WriteEntry(_sourceName, message, type);
        }
        catch (SecurityException)
        {
        }
    }
}
