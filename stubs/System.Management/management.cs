// Stand-in for WMI (System.Management), which only Windows has. It holds what system_info calls
// and answers "select * from <class>" from what Linux shows under /sys: one Win32_NetworkAdapter
// per entry of /sys/class/net (MACAddress), Win32_BIOS (SerialNumber) and
// Win32_ComputerSystemProduct (UUID) from /sys/class/dmi/id, where the file can be read. Any
// other class gives no objects.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher : ComponentModel.Component
    {
        private string class_name;

        public ManagementObjectSearcher(string str_query)
        {
            // The class is the last word of "select * from <class>".
            string[] words = str_query.Trim().Split(' ');
            class_name = words[words.Length - 1];
        }

        public ManagementObjectCollection Get()
        {
            ManagementObjectCollection objects = new ManagementObjectCollection();
            switch (class_name.ToLower())
            {
                case "win32_networkadapter":
                    if (Directory.Exists("/sys/class/net"))
                        foreach (string str_adapter in Directory.GetDirectories("/sys/class/net"))
                            add_object(objects, "MACAddress", Path.Combine(str_adapter, "address"));
                    break;
                case "win32_bios":
                    add_object(objects, "SerialNumber", "/sys/class/dmi/id/product_serial");
                    break;
                case "win32_computersystemproduct":
                    add_object(objects, "UUID", "/sys/class/dmi/id/product_uuid");
                    break;
            }
            return objects;
        }

        // One object with one property read from a file; nothing when the file cannot be read.
        private static void add_object(List<ManagementObject> objects, string str_name, string str_file)
        {
            try
            {
                ManagementObject obj = new ManagementObject();
                obj.Properties.Add(new PropertyData(str_name, File.ReadAllText(str_file).Trim()));
                objects.Add(obj);
            }
            catch (Exception)
            {
            }
        }
    }

    // The objects found; they hold nothing that needs releasing here.
    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private List<PropertyData> properties = new List<PropertyData>();

        public List<PropertyData> Properties
        {
            get { return properties; }
        }
    }

    public class PropertyData
    {
        private string property_name;
        private object property_value;

        public PropertyData(string str_name, object obj_value)
        {
            property_name = str_name;
            property_value = obj_value;
        }

        public string Name
        {
            get { return property_name; }
        }

        public object Value
        {
            get { return property_value; }
        }
    }
}
