// Stand-in for WMI's System.Management off Windows, where Mono's throws NotImplementedException.
// WMI and the machine's power are not rebuilt: it holds only the members Util.shutdownWin32Invoke
// calls, and InvokeMethod writes one line "<method> Flags=<Flags>" to standard output in place of
// the call, powering nothing off.
using System;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
            set { properties[propertyName] = value; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            Console.WriteLine(methodName + " Flags=" + inParameters["Flags"]);
            return new ManagementBaseObject();
        }
    }

    public class ConnectionOptions
    {
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementScope
    {
        public ConnectionOptions Options { get; } = new ConnectionOptions();
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(string path)
        {
        }

        public ManagementScope Scope { get; } = new ManagementScope();

        public void Get()
        {
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject();
        }

        // The one local operating system.
        public ManagementObject[] GetInstances()
        {
            return new ManagementObject[] { new ManagementObject() };
        }
    }
}
