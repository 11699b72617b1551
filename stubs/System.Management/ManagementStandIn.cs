// Stand-in for System.Management (WMI), which exists only on Windows: just the members that
// DeviceInformation calls, in the shapes the net48 library was compiled against. It answers the
// Win32_PnPEntity query with one entry per serial device named COM<n> in the current folder (for
// example a link made by socat), captioned "Serial port stand-in (COM<n>)".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public enum ImpersonationLevel { Default, Anonymous, Identify, Impersonate, Delegate }

    public enum AuthenticationLevel { Unchanged = -1, Default, None, Connect, Call, Packet, PacketIntegrity, PacketPrivacy }

    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }
        public AuthenticationLevel Authentication { get; set; }
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementPath
    {
        public ManagementPath(string path) { Path = path; }
        public string Path { get; }
    }

    public class ManagementScope
    {
        public ManagementPath Path { get; set; }
        public ConnectionOptions Options { get; set; }
        /// <summary>
        /// This connects to nothing, while the System.Management Connect binds the scope to a WMI
        /// namespace.
        /// </summary>
        public void Connect() { }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString) { QueryString = queryString; }
        public string QueryString { get; }
    }

    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>();
        /// <summary>
        /// A property the entry lacks gives null here, whereas System.Management throws a
        /// ManagementException.
        /// </summary>
        public object this[string propertyName] => Properties.TryGetValue(propertyName, out var value) ? value : null;
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ObjectQuery _query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) { _query = query; }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementBaseObject>();
            // Other queries return no entries here, and each entry carries only a Caption, whereas
            // WMI returns every matching object with all its properties.
            if (_query.QueryString.Contains("Win32_PnPEntity"))
            {
                foreach (var name in Directory.GetFileSystemEntries(".").Select(System.IO.Path.GetFileName).Where(n => Regex.IsMatch(n, "^COM[0-9]+$")).OrderBy(n => n))
                {
                    var port = new ManagementObject();
                    port.Properties["Caption"] = "Serial port stand-in (" + name + ")";
                    objects.Add(port);
                }
            }
            return new ManagementObjectCollection(objects);
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection
    {
        private readonly List<ManagementBaseObject> _objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects) { _objects = objects; }

        public ManagementObjectEnumerator GetEnumerator() => new ManagementObjectEnumerator(_objects);

        public class ManagementObjectEnumerator : IDisposable
        {
            private readonly List<ManagementBaseObject> _objects;
            private int _index = -1;

            internal ManagementObjectEnumerator(List<ManagementBaseObject> objects) { _objects = objects; }

            public ManagementBaseObject Current => _objects[_index];
            public bool MoveNext() => ++_index < _objects.Count;
            public void Dispose() { }
        }
    }
}
