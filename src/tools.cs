/*
 * Static helpers for a desktop application: raising an event to each subscriber separately,
 * creating an object in a new application domain, locating the running executable, and building
 * unique folder and file names. Also loads a bitmap without keeping its file, compares files byte
 * by byte, builds rounded-rectangle regions and serializes objects to compact XML text.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Management;
using System.Net.Mail;
using System.Security.Policy;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace bravevex
{
    public class tools
    {
        public delegate void method_invoker();
        public delegate void method_invoker_delegate(method_invoker method_invoker_obj);

        static tools()
        {
        }

        /// <summary>
        /// Calls each subscriber inside its own try block, so one that throws does not stop the
        /// others. When bool_synchronous is false, BeginInvoke runs the call on a thread-pool
        /// thread and EndInvoke is never called, so exceptions thrown by that subscriber never
        /// reach this catch.
        /// </summary>
        public static void report(method_invoker event_delegate, bool bool_synchronous)
        {
            if (event_delegate != null)
            {
                // calling the subscribers individually so that one failing listener does not stop the others
                foreach (MulticastDelegate subscriber in event_delegate.GetInvocationList())
                {
                    // the event type was defined by a method_invoker
                    method_invoker event_subscriber = (method_invoker)subscriber;
                    try
                    {
                        if (bool_synchronous)
                        {
                            event_subscriber();
                        }
                        else
                        {
                            event_subscriber.BeginInvoke(null, null);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        
        /// <summary>
        /// Creates an application domain rooted at the given directory, using the current domain's
        /// configuration file and a copy of its evidence. str_new_object_name must be a full type
        /// name. The caller gets a proxy when the type derives from MarshalByRefObject and a
        /// serialized copy otherwise. The new domain is not unloaded here.
        /// </summary>
        public static object create_in_domain(string str_new_domain_name,
                               string str_new_assembly_name,
                               string str_new_assembly_directory,
                               string str_new_object_name)
        {
            object obj_ret_val = null;

            // create domain info
            AppDomainSetup new_ad_domain_info = new AppDomainSetup();
            new_ad_domain_info.ApplicationBase = "file:///" + str_new_assembly_directory;
            new_ad_domain_info.DisallowBindingRedirects = false;
            new_ad_domain_info.DisallowCodeDownload = true;
            new_ad_domain_info.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;

            // create domain
            AppDomain new_ad = AppDomain.CreateDomain(str_new_domain_name, new Evidence(AppDomain.CurrentDomain.Evidence), new_ad_domain_info);

            // create object in domain
            obj_ret_val = new_ad.CreateInstanceAndUnwrap(str_new_assembly_name, str_new_object_name);

            return obj_ret_val;
        }

        public static string process_path
        {
            get
            {
                string str_ret_val = null;

                // obtain process name/path
                System.Diagnostics.Process proc_ = System.Diagnostics.Process.GetCurrentProcess();
                System.Diagnostics.ProcessModule process_module_ = proc_.MainModule;

                // The full path of the main module file, which is the executable that started the
                // process.
                str_ret_val = process_module_.FileName;                
                
                return str_ret_val;
            }
        }

        public static string process_folder
        {
            get
            {
                return Path.GetDirectoryName(process_path);
            }
        }

        /// <summary>
        /// Copying into a new Bitmap lets the using block dispose the bitmap read from the file,
        /// which GDI+ keeps locked while it exists. The returned copy holds no file, and the caller
        /// must dispose it.
        /// </summary>
        public static Bitmap get_bitmap(string str_path)
        {
            using (Bitmap bitmap_frame = new Bitmap(str_path))
            {
                return new Bitmap(bitmap_frame);
            }
        }

        public static string create_temporary_directory()
        {
            string temp_directory_name;
            // Path.GetRandomFileName gives a random name; the loop picks another only when a
            // directory with that name already exists.
            do
            {
                temp_directory_name = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            }
            while (Directory.Exists(temp_directory_name));

            Directory.CreateDirectory(temp_directory_name);

            return temp_directory_name;
        }

        public static bool compare_files(string str_first, string str_second)
        {
            FileInfo file1 = new FileInfo(str_first);
            FileInfo file2 = new FileInfo(str_second);
            // Files of different lengths are unequal without being read. Otherwise bytes are
            // compared in order and the first difference returns false, so two empty files count
            // as equal.
            if (file1.Length != file2.Length) 
                return false;
            using (FileStream fs1 = file1.OpenRead())
            using (FileStream fs2 = file2.OpenRead())
                for (int i = 0; i < file1.Length; i++)
                    if (fs1.ReadByte() != fs2.ReadByte()) 
                        return false;
            return true;
        }

        
        /// <summary>
        /// Builds a closed figure from four corner arcs joined by edges. i_radius is the width and
        /// height of each arc's bounding box, so the visible corner radius is half of it: 20 gives
        /// 10-pixel corners. Zero or less gives a plain i_width by i_height rectangle. The path is
        /// disposed once the Region exists, and the caller owns the Region.
        /// </summary>
        public static Region create_region(int i_width, int i_height, int i_radius)
        {
            Region reg_ret_val;
            GraphicsPath path = new GraphicsPath();
            path.StartFigure();
            if (i_radius > 0)                               //smooth
            {
                path.AddArc(0, 0, i_radius, i_radius, 180, 90);
                path.AddLine(i_radius, 0, i_width - i_radius, 0);
                path.AddArc(i_width - i_radius - 1, 0, i_radius, i_radius, 270, 90);
                path.AddLine(i_width, i_radius, i_width, i_height - i_radius);
                path.AddArc(i_width - i_radius - 1, i_height - i_radius - 1, i_radius, i_radius, 0, 90);
                path.AddLine(i_width - i_radius, i_height, i_radius, i_height);
                path.AddArc(0, i_height - i_radius - 1, i_radius, i_radius, 90, 90);
            }
            else                                            //straight
            {
                path.AddLine(0, 0, i_width, 0);
                path.AddLine(i_width, 0, i_width, i_height);
                path.AddLine(i_width, i_height, 0, i_height);
            }
            path.CloseFigure();
            reg_ret_val = new Region(path);
            path.Dispose();

            return reg_ret_val;
        }
        
        // creates unique folder name
        public static string get_unique_folder_path(string str_base_path)
        {
            // Only builds a GUID-named path under str_base_path. create_unique_folder and the tmp
            // variants are the ones that create the folder.
            string str_ret_val;
            do
            {
                Guid g = Guid.NewGuid();
                string GuidString = g.ToString();
                str_ret_val = Path.Combine(str_base_path, GuidString);
            }
            while (Directory.Exists(str_ret_val)); // check if that folder exists

            return str_ret_val;
        }

        /// <summary>
        /// Discards the GUID. str_extension must include its own dot, as in ".tmp".
        /// </summary>
        public static string get_unique_file_path(string str_base_path, string str_prefix, string str_extension)
        {
            string str_ret_val = null;
            string str_GUID;

            str_ret_val = get_unique_file_path(str_base_path, str_prefix, str_extension, out str_GUID);

            return str_ret_val;
        }

        /// <summary>
        /// The name is prefix + GUID + extension, so "img_" and ".png" give img_&lt;guid&gt;.png.
        /// It loops only while a file with that name exists, and it creates nothing.
        /// </summary>
        public static string get_unique_file_path(string str_base_path, string str_prefix, string str_extension, out string str_GUID)
        {
            string str_ret_val;
            do
            {
                Guid g = Guid.NewGuid();
                str_GUID = g.ToString();
                string GuidString = str_prefix + str_GUID + str_extension;
                str_ret_val = Path.Combine(str_base_path, GuidString);
            }
            while (File.Exists(str_ret_val)); // check if that file exists

            return str_ret_val;
        }

        // creates unique folder and returns it's path
        public static string create_unique_folder(string str_base_path)
        {
            string str_folder = get_unique_folder_path(str_base_path);
            Directory.CreateDirectory(str_folder); // create that folder  
            return str_folder;
        }

        // creates unique folder in tmp and returns it's path
        public static string create_unique_tmp_folder()
        {
            string str_folder = get_unique_folder_path(Path.GetTempPath());
            Directory.CreateDirectory(str_folder); // create that folder  
            return str_folder;
        }

        /// <summary>
        /// get_system_tmp_folder can return null, and then Path.Combine throws here.
        /// </summary>
        public static string create_unique_system_tmp_folder()
        {
            string str_folder = get_unique_folder_path(get_system_tmp_folder());
            Directory.CreateDirectory(str_folder); // create that folder  
            return str_folder;
        }


        // gets system tmp folder path
        public static string get_system_tmp_folder()
        {
            // Reads the machine-level TEMP, then TMP, instead of the current user's values. The
            // per-user Path.GetTempPath is used only when reading throws, so if neither variable
            // is set the result is null.
            string str_ret_val = null;
               
            try
            {
                str_ret_val = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine);
                if(str_ret_val == null)
                {
                    str_ret_val = Environment.GetEnvironmentVariable("TMP", EnvironmentVariableTarget.Machine);
                }
            }
            catch
            {
                str_ret_val = Path.GetTempPath(); // at any case give back some dummy path ...
            }
                       
            return str_ret_val;
        }

        /// <summary>
        /// Serializes with the static type T. The empty namespace entry drops the xmlns:xsi and
        /// xmlns:xsd declarations, and no XML declaration or indentation is written, giving for
        /// example '&lt;user_info name="x" /&gt;'. A null value gives null.
        /// </summary>
        public static string serialize<T>(T value)
        {
            if (value == null)
            {
                return null;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(T));

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UnicodeEncoding(false, false); // no BOM in a .NET string
            settings.Indent = false;
            settings.OmitXmlDeclaration = true;

            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            using (StringWriter textWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings))
                {
                    serializer.Serialize(xmlWriter, value, ns);
                }
                return textWriter.ToString();
            }
        }
    }  
    
    
    

}
