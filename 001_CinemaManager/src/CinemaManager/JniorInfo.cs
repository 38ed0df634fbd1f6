/*
 * Keeps a device's serial number and info text, derives the host name from the info, and exposes
 * the serial and host name as a JSON object under the keys Source and Alias.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace CinemaManager
{
  class JniorInfo
  {
    public string SerialNumber;
    public string HostName;
    public string Info;
    public List<string> MacroNames = new List<string>();

    public JniorInfo(string serialNumber, string info)
    {
      SerialNumber = serialNumber;
      Info = info;
      HostName = info;

      // For info "lobby|main" the host name is "lobby"; without a '|' the whole info text is kept.
      if (HostName.Contains("|"))
      {
        HostName = HostName.Substring(0, HostName.IndexOf('|'));
      }
    }

    public JObject GetJson()
    {
      var json = new JObject();
      json.Add("Source", new JValue(SerialNumber));
      json.Add("Alias", new JValue(HostName));

      return json;
    }
  }
}
