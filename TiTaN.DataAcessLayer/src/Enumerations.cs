namespace TiTaN.DataAcessLayer
{
    public enum JoinType
    {
        InnerJoinStatement,
        CrossJoinStatement,
        LeftOutertJoinStatement,
        RightOuterJoinStatement
    }

    public enum ComparisonOperator
    {
        Equal,
        NotEqual,
        Like,
        NotLike,
        StartWith,
        EndWith,
        GreaterThan,
        LessThan,
        GreaterThanOrEqual,
        LesThanOrEqual,
        IsNull,
        IsNotNull
    }

    //the statement a condition applies to
    public enum StatementType
    {
        Select,
        Update,
        Delete,
        AllTypes
    }

    //how a condition chains to the next one; None ends the chain
    public enum AndOrCondition
    {
        AndCondition,
        OrCondition,
        None
    }
}
