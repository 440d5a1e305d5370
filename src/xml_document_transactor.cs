/*
 * Decides whether an XML message's name matches one of a set of expected names.
 */
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Xml;


namespace bravevex
{
	public class xml_document_transactor : transactor
	{
		#region fields

		private string name_node_path = null;
		#endregion 
		#region init/clear
		public xml_document_transactor()
		{
		}
        #endregion 
        
        #region properties
		protected override bool check_data(object new_data_obj, object new_template_obj)
		{
			bool bool_result = false;

			string str;
			string[] al_tmp;
			XmlDocument xml_doc = (XmlDocument)new_data_obj;
			try
			{
				// The template must be a string array and the data an XmlDocument.
				al_tmp = (string[])new_template_obj;
				// A missing name node makes node null, so the next line throws; that error is
				// logged with the whole document and rethrown.
				XmlNode node = xml_doc.SelectSingleNode("/SECOM_MSG/Header/MessageName");
				str = node.InnerText;
				foreach(string str_tmp in al_tmp)
				{
					log.message(" check_data, message name: " + str + " template name: " + str_tmp, log.message_types.MT_INFO);
					if(str == str_tmp )
					{
						bool_result = true;
						break;
					}
				}
			}
			catch
			{
				log.message( " error while trying to check message " + xml_doc.OuterXml );
				throw;
			}
			return bool_result;
		}

		public string name_node
		{
			get{ return name_node_path; }
			set{ name_node_path = value; }
		}
		#endregion 
	}
	}
