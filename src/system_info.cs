/*
 * Gathers this machine's identifiers from WMI, plus the OS version string, into public fields that
 * XmlSerializer writes as attributes. init fills the fields. get_string joins the hardware values
 * with commas, and get_table turns the attribute text from get_XML_string into an HTML table.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Web;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Management;
using System.Net.Mail;
using System.Security.Policy;
using System.Security.Cryptography;

namespace bravevex
{
    public class system_info
    {
        [XmlAttribute]
        public string MAC_address;

        [XmlAttribute]
        public string processor_id;

        [XmlAttribute]
        public string BIOS_number;

        [XmlAttribute]
        public string HDD_signature;

        [XmlAttribute]
        public string motherboard_UUID;

        [XmlAttribute]
        public string OS;

        
        public system_info()
        {            
        }


        public void init()
        {
            processor_id = find_property("Win32_Processor", "processorid");
            MAC_address = find_property("Win32_NetworkAdapter", "macaddress");
            BIOS_number = find_property("Win32_BIOS", "serialnumber");
            HDD_signature = find_property("Win32_DiskDrive", "signature");
            motherboard_UUID = find_property("Win32_ComputerSystemProduct", "uuid");
            OS = Environment.OSVersion.VersionString;
        }

        public string get_XML_string()
        {
            string str_ = "";
            // Removing the element name and the closing "/>" leaves only the attribute text, such
            // as ' MAC_address="x" OS="y" '. Null fields are not written at all.
            str_ = tools.serialize(this).Replace("<system_info","").Replace("/>","");
            return str_;
        }

        public string get_string()
        {
            string str_ret_val = "";

            // OS is left out of this list.
            str_ret_val = processor_id + "," + MAC_address + "," + BIOS_number + "," +
                HDD_signature + "," + motherboard_UUID;                
            
            return str_ret_val;
        }

        public string get_table()
        {
            string str_ret_val = "";
            // From ' A="1" B="2" ', each =" becomes a cell break and each closing quote plus space
            // ends a row, giving ' A</td><td>1</td></tr><tr><td>B</td><td>2</td></tr><tr><td>'.
            // The Substring below then drops the last eight characters, the empty "<tr><td>".
            str_ret_val = get_XML_string().Replace("=\"", "</td><td>").Replace("\" ", "</td></tr><tr><td>");
            str_ret_val = str_ret_val.Substring(0, str_ret_val.Length - 8);
            str_ret_val = "<table border=1><tr><td>" + str_ret_val + "</table>";
            return str_ret_val;
        }

        /// <summary>
        /// Returns the named property from the last instance where it is non-empty, so with several
        /// network adapters the last one that has a MAC address wins. Property names are
        /// lower-cased before the comparison, so the name passed in must be lower case. Any WMI
        /// error gives an empty string.
        /// </summary>
        private string find_property(string str_new_table, string str_new_property)
        {
            string str_ret_val = "";            
            
            ManagementObjectSearcher results = new ManagementObjectSearcher("select * from " + str_new_table);
            ManagementObjectCollection objects = null;
            try
            {
                objects = results.Get();
                foreach (ManagementObject obj in objects)
                {
                    foreach (PropertyData info in obj.Properties)
                    {
                        if ( (info.Name.ToLower() == str_new_property) &&
                            (info.Value != null) && (info.Value.ToString() != "")
                        )
                        {
                            str_ret_val = info.Value.ToString();
                        }

                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (objects != null) objects.Dispose();
                results.Dispose();
            }
            
            return str_ret_val;
        }
    }  
}
