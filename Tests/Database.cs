using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.Caching;
using TiTaN.DataAcessLayer;
using Xunit;

// the library's tests and the page's share the sample's database
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Fills and reads the sample's tables through DbManagement.
    /// </summary>
    public static class Database
    {
        static Database()
        {
            //under Mono the first insert into a Cache outside a web host puts the web configuration
            //system in place, which reads no appSettings of this assembly's App.config: keep the one that does
            FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            ConfigurationManager.AppSettings.Get(0);
            object appConfig = configSystem.GetValue(null);
            new Cache().Insert(typeof(Database).FullName, true);
            configSystem.SetValue(null, appConfig);
        }

        public static HttpApplicationState NewApplication()
        {
            return (HttpApplicationState)Activator.CreateInstance(typeof(HttpApplicationState), true);
        }

        public static void Clear()
        {
            DbManagement.ExecuteNonQuery("delete from contacts");
            DbManagement.ExecuteNonQuery("delete from customers");
        }

        public static string AddCustomer(string name, string description)
        {
            HttpApplicationState application = NewApplication();
            ColumnsDetails columns = new ColumnsDetails();
            columns.ColumnName.AddRange(new[] { "Name", "Description" });
            columns.ColumnValue.AddRange(new object[] { name, description });
            DbManagement.InsertNewRecord("customers", columns, ref application, "CustomersCacheKey");
            return DbManagement.GetLastInsertedID();
        }

        public static void AddContact(string customerId, string tel)
        {
            HttpApplicationState application = NewApplication();
            ColumnsDetails columns = new ColumnsDetails();
            columns.ColumnName.AddRange(new[] { "CustomerId", "Tel" });
            columns.ColumnValue.AddRange(new object[] { customerId, tel });
            DbManagement.InsertValuesRecord("contacts", columns, ref application, "CustomersCacheKey");
        }

        //each customer as "Name|Description"
        public static List<string> Customers()
        {
            List<string> customers = new List<string>();
            foreach (DataRow row in DbManagement.GetData("select Name, Description from customers order by CustomerId").Rows)
                customers.Add(row["Name"] + "|" + row["Description"]);
            return customers;
        }
    }
}
