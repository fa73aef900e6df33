namespace TiTaN.DataAcessLayer
{
    /// <summary>
    /// One condition of a where clause, the statement type it applies to and how it chains to the next one.
    /// </summary>
    public class ConditionColumn
    {
        public ConditionColumn(string condtionColumnName, ComparisonOperator conditionComparisonOperator, string conditionColumnValue, StatementType conditionFor, AndOrCondition conditionAndOr)
        {
            CondtionColumnName = condtionColumnName;
            ConditionComparisonOperator = conditionComparisonOperator;
            ConditionColumnValue = conditionColumnValue;
            ConditionFor = conditionFor;
            ConditionAndOr = conditionAndOr;
        }

        public string CondtionColumnName { get; set; }

        public ComparisonOperator ConditionComparisonOperator { get; set; }

        public string ConditionColumnValue { get; set; }

        public StatementType ConditionFor { get; set; }

        public AndOrCondition ConditionAndOr { get; set; }

        //string.Empty means the selected table
        public string ConditionColumnTable { get; set; } = string.Empty;
    }
}
