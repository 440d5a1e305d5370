/*
 * Base class that saves, loads and prints the public state of its runtime subclass as XML, using
 * path as the file location. Load reads the file when it exists and otherwise saves the current
 * defaults there; the read methods parse XML text or UTF-8 bytes with DTDs and external resolution
 * turned off.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace bravevex
{
	public class serializable
	{
		/// <summary>
		/// XmlIgnore keeps the location out of the file; Load sets it on the returned object
		/// instead.
		/// </summary>
		[XmlIgnore]
		public string path;
	    public bool rewrite;
		
		public serializable()
		{
	        this.rewrite = true;
		}
		
		
		
		
		public void Save()
		{
			StreamWriter file_writer = null;
			XmlSerializer xml_serializer = null;
			
			try
			{
				xml_serializer = new XmlSerializer(this.GetType());
				file_writer = new StreamWriter(path,false);
				XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // An empty prefix with an empty namespace stops the serializer from adding the
                // default xsi and xsd declarations to the root.
                ns.Add("", "");
				
				xml_serializer.Serialize(file_writer, this, ns);
			}
			finally
			{
				if(file_writer != null)
				{
					file_writer.Close();
				}
			}
		}
		
		
		
		public serializable Load()
		{
			serializable return_value = null;
			
			XmlSerializer xml_serializer = null;
			FileStream fs = null;
			
			try
			{
				xml_serializer = new XmlSerializer(this.GetType());
				FileInfo fileInfo = new FileInfo(this.path);
				if(fileInfo.Exists)
				{

					fs = fileInfo.OpenRead();
					// A malformed file throws out of Load after the finally closes the stream;
					// only a missing file leads to the save below.
					return_value = (serializable)xml_serializer.Deserialize(XmlReader.Create(fs, safe_reader_settings()));

					return_value.path = this.path;
				}
			}
			finally
			{
				if(fs != null)
				{
					fs.Close();
				}
			}
			
			
			// A missing file is created with the current values, and a failing save is ignored so
			// that Load still returns this object.
			if(return_value == null)
			{
				try
				{
					this.Save();
				}
				catch
				{
					
				}
			}
			
			if(return_value == null)
			{
				return_value = this;
			}
			
			
			return return_value;
		}
		
		public override string ToString ()
		{
			string return_value = null;
			StringWriter file_writer = null;
			XmlSerializer xml_serializer = null;
			try
			{
				xml_serializer = new XmlSerializer(this.GetType());
				file_writer = new StringWriter();
				// Serialized without the empty-namespace setting, so unlike Save the text carries
				// the default namespace declarations.
				xml_serializer.Serialize(file_writer, this);
				return_value = file_writer.ToString();
			}
			finally
			{
				if(file_writer != null)
				{
					file_writer.Close();
				}
			}
			
			return return_value;
		}
		
		
		public serializable read_string(string str_new_input)
		{
			serializable return_value = null;
			
			XmlSerializer xml_serializer = null;
			StringReader sr = null;
			
			try
			{
				try
				{
					xml_serializer = new XmlSerializer(this.GetType());
					sr = new StringReader(str_new_input);

					
					return_value = (serializable)xml_serializer.Deserialize(XmlReader.Create(sr, safe_reader_settings()));
				}
				catch(Exception e)
				{
					// Any parse failure is swallowed and null is returned; path is not set on a
					// successful result either.
					e.GetHashCode();
				}
			}
			finally
			{
				if(sr != null)
				{
					sr.Close();
				}
			}
			
			return return_value;
		}
		
	
		public serializable read_bytes(byte [] b_string)
		{
			return this.read_string(System.Text.Encoding.UTF8.GetString(b_string));
		}
		
		//
		// Настройки чтения XML без обработки DTD и внешних сущностей.
		//
		static XmlReaderSettings safe_reader_settings()
		{
			XmlReaderSettings reader_settings = new XmlReaderSettings();
			// Prohibit makes a document with a DTD throw, and the null resolver keeps external
			// resources from being fetched.
			reader_settings.DtdProcessing = DtdProcessing.Prohibit;
			reader_settings.XmlResolver = null;
			return reader_settings;
		}
	}
}
