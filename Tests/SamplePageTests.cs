/*
 * These tests drive the sample Web Forms page over HTTP at a fixed local address, which must
 * already be served, against the same database. Each test empties the tables, seeds rows through
 * Database, fetches the page and then posts it back as a browser would. The last response is kept
 * in page: Post builds its form from it and replaces it, and Box, Rows and Select parse it with
 * regular expressions. Get must therefore run before the first Post.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The sample page over HTTP, as Sample/start.sh serves it.
    /// </summary>
    public class SamplePageTests
    {
        private const string Url = "http://127.0.0.1:8080/Default.aspx";
        /// <summary>
        /// this holds the HTML of the last response, which every helper reads and Get and Post
        /// replace.
        /// </summary>
        private string page;

        public SamplePageTests()
        {
            Database.Clear();
        }

        private void Get()
        {
            using (WebClient client = new WebClient())
                page = client.DownloadString(Url);
        }

        //posts the form back as a browser does: hidden fields, the boxes, then the given fields
        private void Post(params string[] fields)
        {
            NameValueCollection form = new NameValueCollection();
            // this copies every hidden field whose name starts with "__", such as the view state,
            // which a postback needs; the values are HTML-decoded because the markup encodes them.
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
                form[hidden.Groups[1].Value] = WebUtility.HtmlDecode(hidden.Groups[2].Value);
            // the boxes' current text is resubmitted, so a post that names only txtDescription
            // keeps the name filled in by a selection.
            form["txtName"] = Box("txtName");
            form["txtDescription"] = Box("txtDescription");
            // the fields come as name, value pairs and override anything set above; an odd count
            // throws at fields[i + 1].
            for (int i = 0; i < fields.Length; i += 2)
                form[fields[i]] = fields[i + 1];
            using (WebClient client = new WebClient())
                page = Encoding.UTF8.GetString(client.UploadValues(Url, form));
        }

        private void Select(string name)
        {
            // "|" + name + "|" matches the name cell and never the leading id cell; the name must
            // be HTML-encoded as it is in the grid, and if it is missing FindIndex gives -1, which
            // posts "Select$-1".
            Post("__EVENTTARGET", "GridView1", "__EVENTARGUMENT", "Select$" + Rows().FindIndex(row => row.Contains("|" + name + "|")));
        }

        private string Box(string name)
        {
            // the value attribute is optional because an empty box renders without one; Groups[1]
            // is then "", and Box also returns "" when no box matches.
            Match box = Regex.Match(page, "<input type=\"text\" (?:value=\"([^\"]*)\" )?name=\"" + name + "\"");
            return WebUtility.HtmlDecode(box.Groups[1].Value);
        }

        //the grid's rows, their cells but the select link joined by "|"
        private List<string> Rows()
        {
            List<string> rows = new List<string>();
            // header rows hold th cells, so only data rows match; the first td, the select link,
            // is skipped, and Singleline lets .*? cross line breaks.
            foreach (Match row in Regex.Matches(page, "<tr>\\s*<td>.*?</td>(.*?)</tr>", RegexOptions.Singleline))
            {
                List<string> cells = new List<string>();
                foreach (Match cell in Regex.Matches(row.Groups[1].Value, "<td>(.*?)</td>"))
                    cells.Add(cell.Groups[1].Value);
                rows.Add(string.Join("|", cells));
            }
            return rows;
        }

        [Fact]
        public void ListShowsEveryCustomerWithItsTelephone()
        {
            string ann = Database.AddCustomer("Ann", "first");
            string bob = Database.AddCustomer("Bob", "second");
            Database.AddContact(ann, "555");

            Get();

            Assert.Contains("<th scope=\"col\">ID</th><th scope=\"col\">Customer Name</th><th scope=\"col\">Customer Description</th><th scope=\"col\">Telephone</th>", page);
            // an empty telephone cell renders as &nbsp;.
            Assert.Equal(new[] { ann + "|Ann|first|555", bob + "|Bob|second|&nbsp;" }, Rows());
        }

        [Fact]
        public void InsertAddsACustomerAndClearsTheBoxes()
        {
            Get();
            Post("txtName", "Ann", "txtDescription", "first", "btnInsert", "Insert");

            Assert.Equal(new[] { "Ann|first" }, Database.Customers());
            Assert.Contains("|Ann|first|&nbsp;", Rows()[0]);
            Assert.Equal("", Box("txtName"));
            Assert.Equal("", Box("txtDescription"));
        }

        [Fact]
        public void FailedInsertRollsBackAndKeepsTheBoxes()
        {
            string name = new string('x', 60);
            Get();
            // the test expects the page to roll back the failed insert and show the boxes with the
            // submitted text.
            Post("txtName", name, "txtDescription", "too long", "btnInsert", "Insert");

            Assert.Empty(Database.Customers());
            Assert.Equal(name, Box("txtName"));
            Assert.Equal("too long", Box("txtDescription"));
        }

        [Fact]
        public void SelectPutsTheStoredTextIntoTheBoxes()
        {
            Database.AddCustomer("Ann", "first");
            Database.AddCustomer("Tom & Jerry", "");
            Get();

            // the grid cell holds the HTML-encoded name, so Select is given "&amp;".
            Select("Tom &amp; Jerry");

            Assert.Equal("Tom & Jerry", Box("txtName"));
            Assert.Equal("", Box("txtDescription"));
        }

        [Fact]
        public void UpdateChangesTheSelectedCustomerAlone()
        {
            Database.AddCustomer("Tom & Jerry", "first");
            Database.AddCustomer("Bob", "second");
            Get();
            Select("Tom &amp; Jerry");

            // txtName is carried over from the selection, so only the description changes.
            Post("txtDescription", "changed", "btnUpdate", "Update");

            Assert.Equal(new[] { "Tom & Jerry|changed", "Bob|second" }, Database.Customers());
            Assert.Equal("", Box("txtName"));
        }

        [Fact]
        public void DeleteRemovesTheSelectedCustomerAlone()
        {
            Database.AddCustomer("Ann", "first");
            Database.AddCustomer("Bob", "second");
            Get();
            Select("Ann");

            Post("btnDelete", "Delete");

            Assert.Equal(new[] { "Bob|second" }, Database.Customers());
            Assert.Equal(1, Rows().Count);
        }

        [Fact]
        public void UpdateAndDeleteChangeNothingWithoutASelection()
        {
            Database.AddCustomer("Ann", "first");
            Get();

            // with no row selected, neither the update nor the delete is expected to change the
            // table.
            Post("txtName", "Bob", "txtDescription", "second", "btnUpdate", "Update");
            Post("btnDelete", "Delete");

            Assert.Equal(new[] { "Ann|first" }, Database.Customers());
        }
    }
}
