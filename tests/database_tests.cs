/*
 * Runs the database layer against a live MariaDB server reached through ODBC, taking the
 * connection string from BRAVEVEX_ODBC when that variable is set. Each fact starts with a freshly
 * created persons table, so auto-increment ids start at 1 again and row counts are exact. Raw SQL
 * goes through database_provider, while person_row objects are built on sql_server_provider, so
 * the checks read through one provider what the rows wrote through the other. The facts cover the
 * provider's execute, scalar, fill and error paths, row insert, update and delete, the selection
 * options, and the exports of selected rows.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace bravevex.tests
{
    /// <summary>
    /// A caller's row of the table persons: declares its columns, the identity and the time stamp.
    /// </summary>
    public class person_row : database_row
    {
        /// <summary>
        /// Column ids are positions used by the indexer and the export calls; each add_column pairs
        /// a column name with one of them and a default value.
        /// </summary>
        public const int id = 0, name = 1, age = 2, stamp = 3;

        public person_row(database_provider db) : base(db, "persons")
        {
        }

        protected override void set_columns()
        {
            // id and stamp default to null: the database fills in id, and the tests fill in stamp.
            add_column("id", id, null);
            add_column("name", name, "");
            add_column("age", age, 0);
            add_column("stamp", stamp, null);
            // identity marks the auto-increment column, and time_stamp_id names the column whose
            // newest value get_latest looks for.
            identity = id;
            time_stamp_id = stamp;
        }

        protected override string create_filter()
        {
            // Rows are matched by name, with the value quoted by ToSQLValueString; deleting a row
            // that holds only the name "bob" removes just bob's row below.
            return " where name = " + convert.ToSQLValueString(this[name]);
        }

        protected override database_row create_row(database_provider db)
        {
            // The rows of a select come back as person_row objects, which the tests cast to.
            return new person_row(db);
        }
    }

    public class database_tests
    {
        /// <summary>
        /// Set BRAVEVEX_ODBC to point the facts at another server; the fallback expects a local
        /// database and a user both called bravevex.
        /// </summary>
        public static readonly string connection_string =
            Environment.GetEnvironmentVariable("BRAVEVEX_ODBC") ??
            "Driver={MariaDB Unicode};Server=localhost;Database=bravevex_tests;User=bravevex;Password=bravevex;";

        database_provider db = new database_provider();
        sql_server_provider server = new sql_server_provider();

        public database_tests()
        {
            db.connection_string = connection_string;
            server.connection_string = connection_string;
            // xUnit builds this class for every fact, so dropping and recreating the table resets
            // its rows and its auto-increment counter.
            db.execute("DROP TABLE IF EXISTS persons");
            // stamp holds a date and time as 19 characters of text whose text order is their time
            // order, which get_latest relies on here.
            db.execute("CREATE TABLE persons (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(40), age INT, stamp VARCHAR(19))");
        }

        person_row new_row()
        {
            person_row row = new person_row(server);
            row.init();
            return row;
        }

        person_row insert(string str_name, int i_age, string str_stamp)
        {
            person_row row = new_row();
            row[person_row.name] = str_name;
            row[person_row.age] = i_age;
            row[person_row.stamp] = str_stamp;
            row.insert();
            return row;
        }

        // Three rows, selected in id order.
        person_row select_three()
        {
            // The rows get ids 1, 2 and 3 in this order; bob has the newest stamp, and the ages
            // 30, 25 and 41 all differ, so every sort has one right answer.
            insert("ann", 30, "2026/01/01 10:00:00");
            insert("bob", 25, "2026/03/01 10:00:00");
            insert("cid", 41, "2026/02/01 10:00:00");
            person_row rows = new_row();
            // Ordering by id keeps the rows in insertion order: ann, bob, cid.
            rows.order_by_id = person_row.id;
            rows.select_all();
            return rows;
        }

        [Fact]
        public void provider_fills_executes_and_returns_scalars()
        {
            db.execute("INSERT INTO persons (name, age) VALUES ('ann', 30), ('bob', 25)");
            // 30 + 25 = 55; MariaDB returns the SUM of an INT column as a decimal, hence
            // Convert.ToInt32.
            Assert.Equal(55, Convert.ToInt32(db.execute_scalar("SELECT SUM(age) FROM persons")));
            DataSet ds = db.fill_dataset(new DataSet(), "SELECT name FROM persons ORDER BY name");
            Assert.Equal("bob", ds.Tables[0].Rows[1][0]);
            // A query with no rows gives null, not DBNull.
            Assert.Null(db.execute_scalar("SELECT name FROM persons WHERE age > 100"));
        }

        [Fact]
        public void provider_throws_other_errors_after_one_attempt()
        {
            // A unique misspelt statement, so its log messages can be told apart from those of
            // other runs.
            string query = "SELEKT " + Guid.NewGuid().ToString("N");
            // Counts the server sessions of the test user, both before and after the failures.
            string connections = "SELECT COUNT(*) FROM information_schema.PROCESSLIST WHERE USER = 'bravevex'";
            int open = Convert.ToInt32(db.execute_scalar(connections));
            Assert.Throws<OdbcException>(() => db.execute(query));
            Assert.Throws<OdbcException>(() => db.execute_scalar(query));
            Assert.Throws<OdbcException>(() => db.fill_dataset(new DataSet(), query));
            // The failed calls leave no connection open.
            Assert.Equal(open, Convert.ToInt32(db.execute_scalar(connections)));
            // Every attempt is logged in one message with the statement: three calls, one attempt each.
            string[] messages = File.ReadAllText(new AppLog().FilePath, Encoding.Unicode).Split(new string[] { "Thread: " }, StringSplitOptions.None);
            // AppLog with no arguments points at the default log, whose UTF-16 text is split at
            // "Thread: ", the start of every message.
            Assert.Equal(3, Array.FindAll(messages, m => m.Contains(query)).Length);
        }

        [Fact]
        public void provider_notifies_every_subscriber()
        {
            ManualResetEvent first = new ManualResetEvent(false), second = new ManualResetEvent(false);
            object writer = new object(), first_got = null;
            // Both handlers are attached to the same event, and each signals its own wait handle.
            db.writer_notification += obj => { first_got = obj; first.Set(); };
            db.writer_notification += obj => second.Set();
            db.notify(writer);
            // The handlers may run on another thread, so the check waits up to five seconds for
            // both signals instead of assuming they ran inside notify.
            Assert.True(WaitHandle.WaitAll(new WaitHandle[] { first, second }, 5000));
            Assert.Same(writer, first_got);
        }

        [Fact]
        public void row_insert_select_and_identity()
        {
            // ann takes id 1, so the next insert's identity is 2.
            insert("ann", 30, null);
            person_row row = new_row();
            row[person_row.age] = 7;
            row[person_row.name] = "bob";
            object identity;
            row.insert(out identity);
            Assert.Equal(2, Convert.ToInt32(identity));

            person_row read = new_row();
            read.filter_string = " where id = 2";
            read.select();
            // filling_flag reports that the select found a row and copied it into this object.
            Assert.True(read.filling_flag);
            Assert.Equal("bob", read[person_row.name]);
            Assert.Equal(7, Convert.ToInt32(read[person_row.age]));
        }

        [Fact]
        public void row_update_or_insert_and_delete()
        {
            person_row row = new_row();
            row[person_row.name] = "ann";
            row[person_row.age] = 30;
            // No row named ann exists yet, so this call inserts one.
            row.update_or_insert();
            row.make_filter();
            row.select();
            row[person_row.age] = 31;
            // The row now exists, so this call updates it: the count stays at 1 and age becomes
            // 31.
            row.update_or_insert();
            Assert.Equal(1, Convert.ToInt32(db.execute_scalar("SELECT COUNT(*) FROM persons")));
            Assert.Equal(31, Convert.ToInt32(db.execute_scalar("SELECT age FROM persons WHERE name = 'ann'")));

            row[person_row.age] = 32;
            row.update();
            Assert.Equal(32, Convert.ToInt32(db.execute_scalar("SELECT age FROM persons")));

            insert("bob", 25, null);
            insert("cid", 41, null);
            person_row bob = new_row();
            bob[person_row.name] = "bob";
            // bob holds only a name, so its filter deletes bob's row and leaves ann and cid.
            bob.delete();
            Assert.Null(db.execute_scalar("SELECT id FROM persons WHERE name = 'bob'"));
            // delete_all removes every remaining row, not only the rows that match the filter.
            bob.delete_all();
            Assert.Equal(0, Convert.ToInt32(db.execute_scalar("SELECT COUNT(*) FROM persons")));
        }

        [Fact]
        public void row_select_all_orders_tops_and_limits()
        {
            person_row rows = select_three();
            Assert.Equal(3, rows.rows.Count);
            Assert.Equal("ann", ((person_row)rows.rows[0])[person_row.name]);

            rows = new_row();
            // order_by_id_desc takes a column id, here age, so the ages run 41, 30, 25 and top 2
            // keeps cid and ann.
            rows.order_by_id_desc = person_row.age;
            rows.top = 2;
            rows.select_all();
            Assert.Equal(2, rows.rows.Count);
            Assert.Equal("cid", ((person_row)rows.rows[0])[person_row.name]);
            Assert.Equal("ann", ((person_row)rows.rows[1])[person_row.name]);

            // All three names come back although the object holds only two rows.
            ArrayList names = rows.select_distinct(person_row.name);
            Assert.Equal(3, names.Count);

            // A select that finds nothing leaves no rows of the one before.
            rows.filter_string = " where age > 100";
            // The reused object keeps its order and top from before; only the filter changes.
            rows.select_all();
            Assert.Empty(rows.rows);

            rows = new_row();
            // max caps the result: three rows against a limit of 2 throw, and the exception
            // carries both numbers.
            rows.max = 2;
            too_big_results_set_exception e = Assert.Throws<too_big_results_set_exception>(() => rows.select_all());
            Assert.Equal(2, e.limit);
            Assert.Equal(3, e.size);
        }

        [Fact]
        public void row_get_latest_takes_the_newest_stamp()
        {
            select_three();
            person_row latest = new_row();
            // bob's stamp is the newest, though bob has neither the first nor the last id.
            latest.get_latest();
            Assert.True(latest.filling_flag);
            Assert.Equal("bob", latest[person_row.name]);
        }

        [Fact]
        public void exports_of_selected_rows()
        {
            person_row rows = select_three();
            int[] ids = { person_row.name, person_row.age };
            string[] names = { "Name", "Age" };

            // Each exported row starts with the id, then the chosen columns, all as strings.
            DataTable table = rows.get_rows_table(ids, names);
            Assert.Equal(new object[] { "2", "bob", "25" }, table.Rows[1].ItemArray);

            // Transposed, each chosen column becomes a row: its caption first, then one cell per
            // selected row. With -1 there is no key, so Rows[1] is Age.
            table = rows.get_rows_table_transposed(ids, names, -1);
            Assert.Equal(new object[] { "Age", "30", "25", "41" }, table.Rows[1].ItemArray);
            // With name as the key, the names become column headers after the caption column: ann,
            // bob, cid.
            table = rows.get_rows_table_transposed(new int[] { person_row.age, person_row.name }, new string[] { "Age", "Name" }, person_row.name);
            Assert.Equal("bob", table.Columns[2].ColumnName);
            Assert.Equal(new object[] { "Age", "30", "25", "41" }, table.Rows[0].ItemArray);
            // The key column is left out of the rows wherever it stands in the list, so only Age
            // remains.
            table = rows.get_rows_table_transposed(ids, names, person_row.name);
            Assert.Equal(1, table.Rows.Count);
            Assert.Equal(new object[] { "Age", "30", "25", "41" }, table.Rows[0].ItemArray);
            // With ids alone there is no caption column: the name values become the headers, with
            // cid at column 2, and Rows[0] holds the ages.
            table = rows.get_rows_table_transposed(ids);
            Assert.Equal("cid", table.Columns[2].ColumnName);
            Assert.Equal(new object[] { "30", "25", "41" }, table.Rows[0].ItemArray);

            // CSV puts no spaces and no line break after the last row; the text form puts a space
            // before each value and ", " between them; RTF wraps the text form and ends every line
            // but the last with \par.
            Assert.Equal("ann,30\r\nbob,25\r\ncid,41", rows.get_rows_csv(ids));
            Assert.Equal(" ann, 30\r\n bob, 25\r\n cid, 41", rows.get_rows_txt(ids));
            string rtf = rows.get_rows_rtf(ids);
            Assert.StartsWith("{\\rtf1", rtf);
            Assert.EndsWith(" ann, 30\\par\r\n bob, 25\\par\r\n cid, 41}", rtf);

            // With the third argument false the ages come out descending, cid's 41 first and bob's
            // 25 last; the two-argument call below sorts ascending.
            rows.sort(person_row.age, true, false);
            Assert.Equal("cid", ((person_row)rows.rows[0])[person_row.name]);
            Assert.Equal("bob", ((person_row)rows.rows[2])[person_row.name]);
            // Rows with the same key are all kept.
            ((person_row)rows.rows[0])[person_row.age] = 25;
            // With cid set to 25 the ages are 25, 30 and 25, so ascending order puts ann's 30
            // last.
            rows.sort(person_row.age, true);
            Assert.Equal(3, rows.rows.Count);
            Assert.Equal("ann", ((person_row)rows.rows[2])[person_row.name]);

            // A column with no value and no default exports as empty text.
            ((person_row)rows.rows[0])[person_row.stamp] = DBNull.Value;
            int[] stamps = { person_row.stamp };
            Assert.Equal("", rows.get_rows_table(stamps, new string[] { "Stamp" }).Rows[0][1]);
            Assert.Equal("", rows.get_rows_table_transposed(stamps, new string[] { "Stamp" }, -1).Rows[0][1]);
            // A null key value still gets a column, so the caption plus three rows makes four
            // columns.
            Assert.Equal(4, rows.get_rows_table_transposed(ids, names, person_row.stamp).Columns.Count);
            Assert.Equal("", rows.get_rows_table_transposed(new int[] { person_row.name, person_row.stamp }).Rows[0]["cid"]);
            // An empty value gives an empty CSV line, 20 spaces in the text form, and the same
            // padding before \par in RTF.
            Assert.StartsWith("\r\n", rows.get_rows_csv(stamps));
            Assert.StartsWith(new string(' ', 20) + "\r\n", rows.get_rows_txt(stamps));
            Assert.Contains("\n\r" + new string(' ', 20) + "\\par", rows.get_rows_rtf(stamps));
            person_row empty = new_row();
            // get_table lists one row per column, found by the column's name, with its value under
            // "Value".
            Assert.Equal("", empty.get_table().Rows.Find("stamp")["Value"]);
            Assert.Equal("", empty.get_table(stamps, new string[] { "Stamp" }).Rows[0]["Value"]);
            Assert.Equal("", empty.get_table(stamps, new string[] { "Stamp" }, true).Rows[0]["Value"]);

            person_row data = new_row();
            // select_dataset fills the dataset table instead of the rows list.
            data.select_dataset();
            // Here the dataset export holds all four columns, id first, although ids names only
            // two.
            Assert.StartsWith("1,ann,30,2026/01/01 10:00:00\r\n2,bob", data.get_rows_csv(ids));
            rtf = data.get_rows_rtf(ids);
            Assert.StartsWith("{\\rtf1", rtf);
            Assert.Contains(" 1, ann, 30, 2026/01/01 10:00:00\\par\r\n 2, bob", rtf);
            Assert.EndsWith("}", rtf);
            // alter_dataset_table keeps only the listed columns and gives them the captions passed
            // in.
            data.alter_dataset_table(new int[] { person_row.age }, new string[] { "Years" });
            Assert.Equal(1, data.dataset_table.Columns.Count);
            Assert.Equal("Years", data.dataset_table.Columns[0].Caption);
            data.filter_string = " where age > 100";
            data.select_dataset();
            // An empty dataset exports as empty text.
            Assert.Equal("", data.get_rows_csv(ids));
        }
    }
}
