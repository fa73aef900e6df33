namespace TiTaN.DataAcessLayer
{
    /// <summary>
    /// A table joined to the selected one and the column it adds to the select list.
    /// </summary>
    public class JoinDetail
    {
        public JoinDetail(JoinType joinStatementType, string joinTableName, string requiredColumnName, string requiredColumnDisplayName, string currentJoinColumnName, string joinColumnName)
        {
            JoinStatementType = joinStatementType;
            JoinTableName = joinTableName;
            RequiredColumnName = requiredColumnName;
            RequiredColumnDisplayName = requiredColumnDisplayName;
            CurrentJoinColumnName = currentJoinColumnName;
            JoinColumnName = joinColumnName;
        }

        public JoinType JoinStatementType { get; set; }

        public string JoinTableName { get; set; }

        public string RequiredColumnName { get; set; }

        public string RequiredColumnDisplayName { get; set; } = string.Empty;

        //string.Empty means the selected table
        public string CurrentJoinTableName { get; set; } = string.Empty;

        public string CurrentJoinColumnName { get; set; }

        public string JoinColumnName { get; set; }
    }
}
