/*
 * An exception that carries a row limit, the number of rows a statement can return and the
 * statement text, and puts all three in its message.
 */
using System;
using System.Web;

namespace bravevex
{
    public class too_big_results_set_exception:Exception
    {        
        private int size_limit;
        private int current_size;
        private string select_statement;

        /// <summary>
        /// The message puts the statement on its own line. With limit 100 and size 250 it ends with
        /// "can return 250 rows, while limit is set to 100".
        /// </summary>
        public too_big_results_set_exception(int i_size_limit, int i_current_size, string str_select_statement):base("Too many rows: the statement \r\n" + str_select_statement + " \r\n can return " + i_current_size + " rows, while limit is set to " + i_size_limit) 
        {
            size_limit = i_size_limit;
            current_size = i_current_size;
            select_statement = str_select_statement;
        }

        public int limit
        {
            get
            {
                return size_limit;
            }
        }

        public int size
        {
            get
            {
                return current_size;
            }
        }

        public string statement
        {
            get
            {
                return select_statement;
            }
        }
    }
}
