// Stand-in for SQL Server's command: wraps an OdbcCommand on a MariaDB connection and rewrites
// SQL Server's forms that MariaDB rejects: "DELETE <table> ..." becomes "DELETE FROM <table> ...",
// "Select top N ..." becomes "Select ... LIMIT N", and "INSERT ... SELECT @@IDENTITY" runs the
// insert and then SELECT @@IDENTITY on the same open connection.
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Text.RegularExpressions;

namespace bravevex
{
    public class sql_server_command : DbCommand
    {
        private OdbcCommand command = new OdbcCommand();

        private static readonly Regex delete_form = new Regex(@"^\s*DELETE\s+(?!FROM\s)", RegexOptions.IgnoreCase);
        /// <summary>
        /// Only a statement that starts with Select top is rewritten; a TOP inside a subquery
        /// reaches MariaDB unchanged, whereas SQL Server accepts it there.
        /// </summary>
        private static readonly Regex top_form = new Regex(@"^\s*Select\s+top\s+(\d+)\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex identity_form = new Regex(@"^(\s*INSERT\s.*)\sSELECT\s+@@IDENTITY\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public override string CommandText { get; set; }

        // The statement in MariaDB's form.
        private string mariadb_text(string str_text)
        {
            str_text = delete_form.Replace(str_text, "DELETE FROM ");
            return top_form.Replace(str_text, "Select $2 LIMIT $1");
        }

        public override int ExecuteNonQuery()
        {
            command.CommandText = mariadb_text(CommandText);
            return command.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            Match insert = identity_form.Match(CommandText);
            if (!insert.Success)
            {
                command.CommandText = mariadb_text(CommandText);
                return command.ExecuteScalar();
            }
            // SqlCommand sends the insert and SELECT @@IDENTITY to the server as one batch; this
            // stub runs them as two separate statements.
            command.CommandText = insert.Groups[1].Value;
            command.ExecuteNonQuery();
            command.CommandText = "SELECT @@IDENTITY";
            return command.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            command.CommandText = mariadb_text(CommandText);
            return command.ExecuteReader(behavior);
        }

        protected override DbConnection DbConnection
        {
            get { return command.Connection; }
            set { command.Connection = (OdbcConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return command.Transaction; }
            set { command.Transaction = (OdbcTransaction)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return command.Parameters; }
        }

        public override int CommandTimeout
        {
            get { return command.CommandTimeout; }
            set { command.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return command.CommandType; }
            set { command.CommandType = value; }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return command.UpdatedRowSource; }
            set { command.UpdatedRowSource = value; }
        }

        public override bool DesignTimeVisible { get; set; }

        public override void Cancel()
        {
            command.Cancel();
        }

        public override void Prepare()
        {
            command.Prepare();
        }

        protected override DbParameter CreateDbParameter()
        {
            return command.CreateParameter();
        }
    }
}
