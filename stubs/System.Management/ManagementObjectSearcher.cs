// Stand-in for Windows' WMI (System.Management), which Mono does not implement. It holds only what
// MainForm.GetSerialPort calls and answers its Win32_PnPEntity query from the registry as Windows
// keeps devices: each instance key three levels under HKLM\SYSTEM\CurrentControlSet\Enum is one
// entity.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace System.Management
{
    public class ObjectQuery
    {
        public string QueryString { get; set; }
    }

    public class ManagementObject
    {
        readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName] => properties[propertyName];
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly List<ManagementObject> objects = new List<ManagementObject>();

        internal void Add(ManagementObject o) => objects.Add(o);

        public IEnumerator GetEnumerator() => objects.GetEnumerator();
    }

    public class ManagementObjectSearcher
    {
        const string EnumKey = @"SYSTEM\CurrentControlSet\Enum";

        public ObjectQuery Query { get; } = new ObjectQuery();

        public ManagementObjectCollection Get()
        {
            var collection = new ManagementObjectCollection();
            // Only a WHERE clause of the form property='value' is understood; WQL compares
            // strings without regard to case.
            var where = Regex.Match(Query.QueryString, @"\bwhere\s+(\w+)\s*=\s*'([^']*)'", RegexOptions.IgnoreCase);
            var instances = from enumerator in SubKeyNames(EnumKey)
                            from device in SubKeyNames(EnumKey + @"\" + enumerator)
                            from instance in SubKeyNames(EnumKey + @"\" + enumerator + @"\" + device)
                            select enumerator + @"\" + device + @"\" + instance;
            foreach (var path in instances)
            {
                using (var instanceKey = Registry.LocalMachine.OpenSubKey(EnumKey + @"\" + path))
                {
                    // WMI reports the instance path in upper case; Mono keeps key names in lower
                    // case.
                    var properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                    {
                        ["Name"] = instanceKey.GetValue("FriendlyName"),
                        ["PNPClass"] = instanceKey.GetValue("Class"),
                        ["DeviceID"] = path.ToUpperInvariant()
                    };
                    if (!where.Success || string.Equals(properties[where.Groups[1].Value] as string, where.Groups[2].Value, StringComparison.OrdinalIgnoreCase))
                    {
                        collection.Add(new ManagementObject(properties));
                    }
                }
            }
            return collection;
        }

        static string[] SubKeyNames(string path)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(path))
            {
                return key?.GetSubKeyNames() ?? new string[0];
            }
        }
    }
}
