using System.Collections.Generic;

namespace TiTaN.DataAcessLayer
{
    /// <summary>
    /// Describes the columns, values, joins and conditions from which DbManagement builds its statements.
    /// </summary>
    public class ColumnsDetails
    {
        public List<string> ColumnName { get; set; } = new List<string>();

        //display names pair with ColumnName by position
        public List<string> ColumnDisplayName { get; set; } = new List<string>();

        public List<object> ColumnValue { get; set; } = new List<object>();

        //columns left out of insert and update statements
        public List<string> EliminatedColumns { get; set; } = new List<string>();

        public List<JoinDetail> JoinDetails { get; set; } = new List<JoinDetail>();

        public List<ConditionColumn> ConditionColumns { get; set; } = new List<ConditionColumn>();

        //a caller's own condition that replaces the one built from ConditionColumns
        public string SelectConditionString { get; set; }

        public string UpdateConditionString { get; set; }

        public string DeleteConditionString { get; set; }
    }
}
