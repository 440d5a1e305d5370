namespace bravevex
{
    /// <summary>
    /// data structure representing single column of a table
    /// </summary>
    internal class database_column
    {
        /// <summary>
        /// Holds a column's value, its default, its name and a numeric id.
        /// </summary>
        public object data;
        public object default_data;        
        public string name;
        public int id;

        public database_column()
        {
        }
    }
}
