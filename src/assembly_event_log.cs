/*
 * Writes to the Windows event log under a source named after an assembly plus a trailing dot, and
 * registers that source if it does not exist yet.
 */
using System.Diagnostics;
using System.Reflection;

namespace bravevex
{
    public class assembly_event_log:EventLog
    {
        private string assembly_name;
        private string source_name;

        /// <summary>
        /// GetExecutingAssembly returns the assembly that holds this class, not the caller's
        /// assembly.
        /// </summary>
        public assembly_event_log() : base()
        {            
            // get assebly name
            assembly_name = Assembly.GetExecutingAssembly().GetName().Name;
            init();
        }

        public assembly_event_log(string string_assembly_name): base()
        {
            assembly_name = string_assembly_name;
            init();
        }

        public void init()
        {            
            // get source string
            source_name = assembly_name + "." ;

            // create event log source if doesn't exist
            if (!EventLog.SourceExists(source_name))
            {
                // An empty log name sends the source to the Application log, and "." means the
                // local machine. Creating a source usually needs administrator rights.
                EventLog.CreateEventSource(source_name, "", ".");
            }
            Source = source_name;
        }

        public string get_source_name()
        {
            return source_name;
        }
    }
}
