/*
 * Bundles a user's name and e-mail with this machine's identifiers and a timestamp, and points the
 * inherited path at system_user.xml.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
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
    public class system_user : serializable
    {
        public user_info user;
        public system_info system;

        [XmlAttribute]
        public DateTime time;

        public system_user()
        {
            user = new user_info();
            system = new system_info();
            // UserAppDataPath ends in a version folder. Taking its parent puts the file one level
            // up, so every version of the application shares it.
            this.path = Path.Combine(Path.GetDirectoryName(Application.UserAppDataPath), "system_user.xml");
        }

        public void init(string str_name, string str_e_mail)
        {
            system.init();
            user.name = str_name;
            user.e_mail = str_e_mail;
            this.time = DateTime.Now;
        }
    }
}
