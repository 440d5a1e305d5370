/*
 * Holds a user's name and e-mail address, written as XML attributes when serialized, and forms the
 * user part of system_user.
 */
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
    public class user_info
    {
        [XmlAttribute]
        public string name;

        [XmlAttribute]
        public string e_mail;
        
        
        public user_info()
        {
        }

    }   
}
