// Stand-in for SQL Server, which cannot be had here: a database_provider that hands every
// statement on to MariaDB through ODBC. database_row writes SQL Server's dialect; the command
// below rewrites the three forms that MariaDB rejects and passes every other statement unchanged.
using System.Data;
using System.Data.Common;

namespace bravevex
{
    public class sql_server_provider : database_provider
    {
        protected override IDbDataAdapter get_new_adapter()
        {
            return new sql_server_adapter();
        }

        protected override IDbCommand get_new_command()
        {
            return new sql_server_command();
        }
    }

    // OdbcDataAdapter only takes an OdbcCommand, so the adapter is a plain DbDataAdapter that runs
    // the sql_server_command it is given.
    public class sql_server_adapter : DbDataAdapter
    {
    }
}
