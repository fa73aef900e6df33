using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TiTaN.DataAcessLayer;

namespace Sample
{
    public partial class _Default : System.Web.UI.Page
    {
        /// <summary>
        /// The selected ID lives in ViewState so it survives postbacks; an empty string means no
        /// customer is selected, which blocks update and delete.
        /// </summary>
        public string CustomerID 
        {
            get 
            { 
                if (ViewState["CustomerID"] != null) 
                    return ViewState["CustomerID"].ToString();
                else
                    return string.Empty;
            }
            set { ViewState.Add("CustomerID",value); }
        }
       
        private void BindGrid()
        {
           //bind customers
            HttpApplicationState application = Application;
            System.Web.Caching.Cache cache = Cache;
            // The same cache key is passed to insert, update and delete so the grid is read from
            // the database again after each change.
            GridView1.DataSource = DbManagement.SelectRecords("Customers",CustomerClmns(), "CustomersCacheKey", ref application, ref cache);
            GridView1.DataBind();
        }

        /// <summary>
        /// Customers columns details
        /// </summary>
        private ColumnsDetails CustomerClmns()
        {
            //initialize customers columns details
            ColumnsDetails objDetails = new ColumnsDetails();
            //set customer columns names
            objDetails.ColumnName.AddRange(new string[]{"CustomerId","Name","Description"});
            // Display names pair with ColumnName by position, so both lists must keep the same
            // order and length.
            objDetails.ColumnDisplayName.AddRange(new string[] { "ID", "Customer Name", "Customer Description" });
            //join contact table and specify Telephone column
            objDetails.JoinDetails.Add(new JoinDetail(JoinType.LeftOutertJoinStatement, "contacts", "Tel", "Telephone", "CustomerId", "CustomerId"));
            //specify columns that will not be listed in the grid view
            objDetails.EliminatedColumns.Add("CustomerId");
            //set customers columns value
            objDetails.ColumnValue.AddRange(new object[]{null,txtName.Text,txtDescription.Text});
            //set update condition
            objDetails.ConditionColumns.Add(new ConditionColumn("CustomerId", ComparisonOperator.Equal, CustomerID, StatementType.Update, AndOrCondition.None));
            //set delete condition
            objDetails.ConditionColumns.Add(new ConditionColumn("CustomerId", ComparisonOperator.Equal, CustomerID, StatementType.Delete, AndOrCondition.None));
            return objDetails;       
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Binding only on the first request keeps the grid's selection state across postbacks;
            // each button handler rebinds itself after its change.
            if (!IsPostBack)
            {
                //bind customers
                BindGrid();
            }
        }
        /// <summary>
        /// Clear inputs
        /// </summary>
        private void ClearControls()
        {
            txtName.Text = string.Empty;
            txtDescription.Text = string.Empty;
            // Clearing the ID returns the page to the no-selection state after each change.
            CustomerID = string.Empty;
        }
        /// <summary>
        /// Insert new customer
        /// </summary>
        protected void btnInsert_Click(object sender, EventArgs e)
        {
            // On failure the transaction is rolled back and the exception is swallowed, so the
            // inputs stay filled for another try.
            try
            {
                //begin transaction
                DbManagement.BeginTransaction();
                HttpApplicationState application = Application;
                DbManagement.InsertNewRecord("customers",CustomerClmns(), ref application,"CustomersCacheKey");
                // BindGrid runs after commit so the refreshed list includes the new row.
                DbManagement.CommitTransaction();
                //bind customers
                BindGrid();
                //clear textboxes
                ClearControls();
            }
            catch (Exception)
            {
                //roll back transaction
                DbManagement.RollbackTransaction();
            }
        }

        /// <summary>
        /// Cell positions assume column 0 is the select command and the hidden CustomerId still
        /// occupies cell 1; reordering grid columns shifts every index here. Cell text is
        /// HTML-encoded by the grid and an empty value shows as &amp;nbsp;, so the boxes get both
        /// decoded back to the stored text.
        /// </summary>
        protected void GridView1_SelectedIndexChanged(object sender, EventArgs e)
        {

            //CustomerId
            CustomerID = GridView1.SelectedRow.Cells[1].Text;
            //Name
            txtName.Text = Server.HtmlDecode(GridView1.SelectedRow.Cells[2].Text.Replace("&nbsp;", string.Empty));
            //Description
            txtDescription.Text = Server.HtmlDecode(GridView1.SelectedRow.Cells[3].Text.Replace("&nbsp;", string.Empty));
        }

        protected void btnUpdate_Click(object sender, EventArgs e)
        {

            // Without a selected customer the update condition would compare against an empty ID.
            if (!string.IsNullOrEmpty(CustomerID))
            {
                //Update record
                HttpApplicationState application = Application;
                DbManagement.UpdateRecord("customers",CustomerClmns(), ref application, "CustomersCacheKey");
                //Bind grid view
                BindGrid();
                //Clear textboxes
                ClearControls();
            }
        }

        protected void btnDelete_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(CustomerID))
            {
                //Delete record
                HttpApplicationState application = Application;
                DbManagement.DeleteRecord("customers",CustomerClmns(),ref application,"CustomersCacheKey");
                //Bind grid view
                BindGrid();
                //Clear textboxes
                ClearControls();
            }
        }
    }
}
