/*
 * These xUnit tests run DbManagement against the sample's MySQL database and check its statements,
 * caching, transactions and statement description. xUnit builds a new instance for each test, so
 * each test gets its own application state and Cache, and the constructor empties both tables
 * first. Rows are seeded through the Database helpers, then DbManagement's select, insert, update
 * and delete calls are checked with raw queries. The cache tests rely on the application flag
 * stored under "CustomersCacheKey": true means the cached table must be read again. The
 * transaction and statement tests use a second thread as a separate request to show that this
 * state is kept per thread.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Caching;
using MySql.Data.MySqlClient;
using TiTaN.DataAcessLayer;
using Xunit;
using StatementType = TiTaN.DataAcessLayer.StatementType;

namespace Tests
{
    public class DbManagementTests
    {
        /// <summary>
        /// HttpApplicationState has no public constructor, so Database.NewApplication builds it by
        /// reflection; it is passed by ref to every DbManagement call that reads or sets the cache
        /// flag.
        /// </summary>
        private HttpApplicationState application = Database.NewApplication();
        /// <summary>
        /// the Cache is built outside a web host and passed by ref to SelectRecords, which stores
        /// tables in it.
        /// </summary>
        private Cache cache = new Cache();

        public DbManagementTests()
        {
            // this runs before every test, because xUnit creates a new instance for each one, so
            // no test sees another test's rows.
            Database.Clear();
        }

        //customers' id and name, with the telephone joined from contacts
        private static ColumnsDetails CustomersWithTelephone()
        {
            ColumnsDetails columns = new ColumnsDetails();
            columns.ColumnName.AddRange(new[] { "CustomerId", "Name" });
            columns.ColumnDisplayName.AddRange(new[] { "ID", "Customer Name" });
            // this is a left outer join from customers.CustomerId to contacts.CustomerId that adds
            // contacts.Tel as "Telephone", so a customer without a contact still appears, with an
            // empty telephone.
            columns.JoinDetails.Add(new JoinDetail(JoinType.LeftOutertJoinStatement, "contacts", "Tel", "Telephone", "CustomerId", "CustomerId"));
            return columns;
        }

        private static List<string> Column(DataTable table, string column)
        {
            List<string> values = new List<string>();
            foreach (DataRow row in table.Rows)
                values.Add(row[column].ToString());
            // the values are sorted so the assertions do not depend on the row order SelectRecords
            // returns.
            values.Sort();
            return values;
        }

        [Fact]
        public void RawSqlExecutesAndReads()
        {
            Database.AddCustomer("Ann", "first");
            Database.AddCustomer("Bob", "second");

            Assert.True(DbManagement.ExecuteNonQuery("update customers set Description = Name"));
            // MySQL returns count(*) as a 64-bit integer, so the expected value is 2L and not 2.
            Assert.Equal(2L, DbManagement.GetSingle("select count(*) from customers"));
            Assert.Equal(new[] { "Ann|Ann", "Bob|Bob" }, Database.Customers());
        }

        [Fact]
        public void SelectRecordsNamesJoinsAndChainsConditions()
        {
            string ann = Database.AddCustomer("Ann", "first");
            Database.AddCustomer("Bob", "second");
            Database.AddCustomer("Cid", "third");
            Database.AddContact(ann, "555");
            ColumnsDetails columns = CustomersWithTelephone();
            // Select-only, OR-chained to the next condition: Name = 'Ann' or ...
            columns.ConditionColumns.Add(new ConditionColumn("Name", ComparisonOperator.Equal, "Ann", StatementType.Select, AndOrCondition.OrCondition));
            // AllTypes also applies to selects, and None ends the chain, so the select's filter is
            // Name = 'Ann' or Name starts with 'B'.
            columns.ConditionColumns.Add(new ConditionColumn("Name", ComparisonOperator.StartWith, "B", StatementType.AllTypes, AndOrCondition.None));
            // this condition is Delete-only, so the select ignores it and Cid is not returned; Ann
            // and Bob are.
            columns.ConditionColumns.Add(new ConditionColumn("Name", ComparisonOperator.Equal, "Cid", StatementType.Delete, AndOrCondition.None));

            DataTable table = DbManagement.SelectRecords("customers", columns, "CustomersCacheKey", ref application, ref cache);

            // the columns carry the display names, and the joined column comes after the listed
            // ones.
            Assert.Equal(new[] { "ID", "Customer Name", "Telephone" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName, table.Columns[2].ColumnName });
            Assert.Equal(new[] { "Ann", "Bob" }, Column(table, "Customer Name"));
            // Bob has no contact, so the join gives DBNull, whose ToString is ""; after sorting,
            // "" comes before "555".
            Assert.Equal(new[] { "", "555" }, Column(table, "Telephone"));

            //a caller's own condition replaces the built one
            columns.SelectConditionString = "where contacts.Tel is not null";
            // only Ann has a contact row, so the caller's condition leaves Ann alone.
            table = DbManagement.SelectRecords("customers", columns, "CustomersCacheKey", ref application, ref cache);
            Assert.Equal(new[] { "Ann" }, Column(table, "Customer Name"));
        }

        [Fact]
        public void InsertLeavesOutEliminatedColumnsAndInsertValuesFillsEveryColumn()
        {
            ColumnsDetails columns = new ColumnsDetails();
            columns.ColumnName.AddRange(new[] { "CustomerId", "Name", "Description" });
            columns.ColumnValue.AddRange(new object[] { 999, "Ann", "first" });
            // CustomerId is listed with 999 but is eliminated, so the database assigns the id; the
            // next asserts check that the id is not 999 and is the newest one.
            columns.EliminatedColumns.Add("CustomerId");

            Assert.True(DbManagement.InsertNewRecord("customers", columns, ref application, "CustomersCacheKey"));
            string id = DbManagement.GetLastInsertedID();
            Assert.NotEqual("999", id);
            Assert.Equal(id, DbManagement.GetSingle("select max(CustomerId) from customers").ToString());

            ColumnsDetails contact = new ColumnsDetails();
            contact.ColumnName.AddRange(new[] { "CustomerId", "Tel" });
            contact.ColumnValue.AddRange(new object[] { id, "555" });
            // InsertValuesRecord writes every listed column, including CustomerId, which links the
            // contact to the new customer.
            Assert.True(DbManagement.InsertValuesRecord("contacts", contact, ref application, "CustomersCacheKey"));
            DataTable contacts = DbManagement.GetData("select CustomerId, Tel from contacts");
            Assert.Equal(id + "|555", contacts.Rows[0]["CustomerId"] + "|" + contacts.Rows[0]["Tel"]);
        }

        [Fact]
        public void UpdateAndDeleteTouchOnlyTheRowsTheirConditionsMatch()
        {
            string ann = Database.AddCustomer("Ann", "first");
            string bob = Database.AddCustomer("Bob", "second");
            Database.AddCustomer("Cid", "third");
            ColumnsDetails columns = new ColumnsDetails();
            columns.ColumnName.AddRange(new[] { "CustomerId", "Name", "Description" });
            // the null for CustomerId is never written, because that column is eliminated from the
            // update.
            columns.ColumnValue.AddRange(new object[] { null, "Anna", "changed" });
            columns.EliminatedColumns.Add("CustomerId");
            columns.ConditionColumns.Add(new ConditionColumn("CustomerId", ComparisonOperator.Equal, ann, StatementType.Update, AndOrCondition.None));
            // both statements share one ColumnsDetails, and each uses only the conditions of its
            // own StatementType: the update targets Ann and the delete targets Bob.
            columns.ConditionColumns.Add(new ConditionColumn("CustomerId", ComparisonOperator.Equal, bob, StatementType.Delete, AndOrCondition.None));

            Assert.True(DbManagement.UpdateRecord("customers", columns, ref application, "CustomersCacheKey"));
            Assert.Equal(new[] { "Anna|changed", "Bob|second", "Cid|third" }, Database.Customers());

            Assert.True(DbManagement.DeleteRecord("customers", columns, ref application, "CustomersCacheKey"));
            Assert.Equal(new[] { "Anna|changed", "Cid|third" }, Database.Customers());

            //without a delete condition nothing is deleted
            Assert.False(DbManagement.DeleteRecord("customers", new ColumnsDetails(), ref application, "CustomersCacheKey"));
            // this drops the Delete condition on Bob; only Ann's Update condition remains, so the
            // delete still has no condition to use and both rows stay.
            columns.ConditionColumns.RemoveAt(1);
            Assert.False(DbManagement.DeleteRecord("customers", columns, ref application, "CustomersCacheKey"));
            Assert.Equal(new[] { "Anna|changed", "Cid|third" }, Database.Customers());
        }

        [Fact]
        public void RollbackUndoesAFailedTransactionAndCommitKeepsOne()
        {
            DbManagement.BeginTransaction();
            Database.AddCustomer("Ann", "first");
            // the test expects the database to reject a 60-character name with a MySqlException,
            // which leaves the transaction open for the rollback.
            Assert.Throws<MySqlException>(() => Database.AddCustomer(new string('x', 60), "too long"));
            Assert.True(DbManagement.RollbackTransaction());
            // the rollback also undoes Ann's insert, which succeeded earlier in the same
            // transaction.
            Assert.Empty(Database.Customers());

            DbManagement.BeginTransaction();
            Database.AddCustomer("Bob", "second");
            Assert.True(DbManagement.CommitTransaction());
            Assert.Equal(new[] { "Bob|second" }, Database.Customers());

            //another request's insert is not part of this one's transaction
            DbManagement.BeginTransaction();
            Database.AddCustomer("Cid", "third");
            // the thread stands for another request: its insert runs on its own connection outside
            // this transaction, and CloseConnection releases that connection.
            Thread request = new Thread(() => { Database.AddCustomer("Dan", "fourth"); DbManagement.CloseConnection(); });
            request.Start();
            request.Join();
            Assert.True(DbManagement.RollbackTransaction());
            // Cid is rolled back with this thread's transaction, while Dan, inserted by the other
            // thread, stays.
            Assert.Equal(new[] { "Bob|second", "Dan|fourth" }, Database.Customers());
        }

        [Fact]
        public void CacheServesSelectsUntilAChangeSetsTheKeyBack()
        {
            Database.AddCustomer("Ann", "first");
            // true marks the cache as stale, so the next select reads the database, stores the
            // table under the key and sets the flag back to false.
            application["CustomersCacheKey"] = true;
            DataTable first = DbManagement.SelectRecords("customers", CustomersWithTelephone(), "CustomersCacheKey", ref application, ref cache);
            Assert.Same(first, cache["CustomersCacheKey"]);
            Assert.False((bool)application["CustomersCacheKey"]);

            //served from the cache although the database changed behind it
            DbManagement.ExecuteNonQuery("delete from customers");
            Assert.Same(first, DbManagement.SelectRecords("customers", CustomersWithTelephone(), "CustomersCacheKey", ref application, ref cache));

            //a cache entry that is gone is read again from the database
            cache.Remove("CustomersCacheKey");
            // the flag is still false, but with no cached entry SelectRecords queries the table
            // again and finds it empty.
            Assert.Empty(DbManagement.SelectRecords("customers", CustomersWithTelephone(), "CustomersCacheKey", ref application, ref cache).Rows);

            ColumnsDetails columns = new ColumnsDetails();
            columns.ColumnName.AddRange(new[] { "Name", "Description" });
            columns.ColumnValue.AddRange(new object[] { "Bob", "second" });
            columns.ConditionColumns.Add(new ConditionColumn("Name", ComparisonOperator.Equal, "Bob", StatementType.AllTypes, AndOrCondition.None));
            DbManagement.InsertNewRecord("customers", columns, ref application, "CustomersCacheKey");
            // the insert sets the flag back to true, so the next select reads Bob from the
            // database.
            Assert.True((bool)application["CustomersCacheKey"]);
            DataTable table = DbManagement.SelectRecords("customers", CustomersWithTelephone(), "CustomersCacheKey", ref application, ref cache);
            Assert.Equal(new[] { "Bob" }, Column(table, "Customer Name"));

            DbManagement.UpdateRecord("customers", columns, ref application, "CustomersCacheKey");
            Assert.True((bool)application["CustomersCacheKey"]);
            // the flag is reset first, so the next assertion shows that the delete itself sets it
            // to true.
            application["CustomersCacheKey"] = false;
            DbManagement.DeleteRecord("customers", columns, ref application, "CustomersCacheKey");
            Assert.True((bool)application["CustomersCacheKey"]);
        }

        [Fact]
        public void CurrentSqlStatementAndParametersDescribeTheLastStatement()
        {
            string ann = Database.AddCustomer("Ann", "first");
            ColumnsDetails columns = new ColumnsDetails();
            columns.ColumnName.Add("Name");
            columns.ColumnValue.Add("Anna");
            // one set column and one condition give the two parameters counted below.
            columns.ConditionColumns.Add(new ConditionColumn("CustomerId", ComparisonOperator.Equal, ann, StatementType.Update, AndOrCondition.None));

            DbManagement.UpdateRecord("customers", columns, ref application, "CustomersCacheKey");
            //another request's statement is described to that request alone
            Thread request = new Thread(() => { Database.AddCustomer("Bob", "second"); DbManagement.CloseConnection(); });
            request.Start();
            // Join makes sure the other thread's insert has run before this thread's description
            // is checked.
            request.Join();

            // StartsWith is used because the text after @conditionParameter is not fixed here; the
            // double spaces are part of the built statement.
            Assert.StartsWith("update  customers set Name = @parameter1  where CustomerId = @conditionParameter", DbManagement.CurrentSqlStatement);
            Assert.Equal(2, DbManagement.CurrentSqlParameters.Count);
            Assert.Equal("Anna", DbManagement.CurrentSqlParameters["@parameter1"]);
            // the condition's value is Ann's id, under the condition parameter's name.
            Assert.Contains(ann, DbManagement.CurrentSqlParameters.Values.Cast<object>());
        }
    }
}
