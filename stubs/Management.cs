// Stand-in for WMI (System.Management), which this machine lacks: it serves Win32_Process (Name, ProcessId) from the
// running processes and meta_class (the classes themselves), filtered by WHERE Prop = 'value'; other classes are empty.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class SelectQuery
    {
        internal Match Parsed;

        public SelectQuery(string queryOrClassName)
        {
            Parsed = Regex.Match(queryOrClassName, @"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*['""](.*)['""])?\s*$", RegexOptions.IgnoreCase);
            ClassName = Parsed.Success ? Parsed.Groups[2].Value : queryOrClassName.Trim();
            if (Parsed.Success && Parsed.Groups[1].Value != "*")
                SelectedProperties.AddRange(Parsed.Groups[1].Value.Split(',').Select(n => n.Trim()).ToArray());
        }

        public string ClassName { get; private set; }
        public StringCollection SelectedProperties { get; } = new StringCollection();
    }

    public class ManagementObjectSearcher : IDisposable
    {
        static readonly string[] ProcessProperties = { "Name", "ProcessId" };

        public ManagementObjectSearcher(SelectQuery query) { Query = query; }

        public SelectQuery Query { get; set; }

        /// <summary>
        /// Returns a List, where the real searcher returns a ManagementObjectCollection, and it
        /// reads no live WMI data.
        /// </summary>
        public List<ManagementObject> Get()
        {
            var objects = Enumerable.Empty<ManagementObject>();
            if (Query.ClassName.Equals("meta_class", StringComparison.OrdinalIgnoreCase))
                objects = new[] { new ManagementObject(new Dictionary<string, object> { { "__Class", "Win32_Process" } }, ProcessProperties) };
            else if (Query.ClassName.Equals("Win32_Process", StringComparison.OrdinalIgnoreCase))
                objects = Process.GetProcesses().Select(p => new ManagementObject(new Dictionary<string, object> { { "Name", ProcessName(p) }, { "ProcessId", (uint)p.Id } }, ProcessProperties));
            var where = Query.Parsed.Groups;
            return objects.Where(o => !where[3].Success || string.Equals(Convert.ToString(o[where[3].Value]), where[4].Value, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        static string ProcessName(Process process)
        {
            try { return process.ProcessName; }
            catch (InvalidOperationException) { return null; }
        }

        /// <summary>
        /// This Dispose does nothing, unlike the real searcher, which releases its WMI resources.
        /// </summary>
        public void Dispose() { }
    }

    public class ManagementObject
    {
        readonly Dictionary<string, object> _values;

        internal ManagementObject(Dictionary<string, object> values, string[] propertyNames)
        {
            _values = new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase);
            Properties = propertyNames.Select(n => new PropertyData { Name = n }).ToList();
        }

        /// <summary>
        /// An unknown property name throws KeyNotFoundException here, where the real indexer throws
        /// ManagementException.
        /// </summary>
        public object this[string propertyName] { get { return _values[propertyName]; } }
        public List<PropertyData> Properties { get; private set; }
    }

    public class PropertyData
    {
        public string Name { get; internal set; }
    }
}
