// Stand-in for WMI (System.Management), which exists only on Windows.
// "SELECT * FROM <class>" in <scope> reads the folder $WMI_REPOSITORY/<scope, with \ as />/<class>:
// each file there is one instance, in file-name order, and each line Property=Value is one property;
// a property without a line is null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private string Folder;

        public ManagementObjectSearcher(string scope, string query)
        {
            string className = query.Substring(query.IndexOf("FROM ", StringComparison.OrdinalIgnoreCase) + 5).Trim();
            Folder = Path.Combine(Environment.GetEnvironmentVariable("WMI_REPOSITORY"), scope.Replace('\\', '/'), className);
        }

        public IEnumerable<ManagementObject> Get()
        {
            if (!Directory.Exists(Folder)) // ohne Ordner gibt es keine Instanzen
                yield break;
            foreach (string file in Directory.GetFiles(Folder).OrderBy(name => name, StringComparer.Ordinal))
                yield return new ManagementObject(file);
        }
    }

    public class ManagementObject
    {
        private Dictionary<string, string> Properties = new Dictionary<string, string>();

        public ManagementObject(string file)
        {
            foreach (string line in File.ReadAllLines(file))
            {
                int split = line.IndexOf('=');
                if (split > 0)
                    Properties[line.Substring(0, split)] = line.Substring(split + 1);
            }
        }

        public object this[string propertyName]
        {
            get { return Properties.GetValueOrDefault(propertyName); }
        }
    }
}
