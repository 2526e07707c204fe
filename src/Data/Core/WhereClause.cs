/*
 * Describes queries and table metadata. A where clause is a field, an operator and a value that
 * DatabaseBase binds as a parameter, and DataType is the coarse type GetTableStructure gives each
 * column.
 */
namespace SoldeVex.PriveBex.Data.Core
{
    public enum WhereClauseOperator
    {
        Equal,
        NotEqual,
        LowThan,
        HigherThan,
        LowThanEqual,
        HigherThanEqual
    }

    public class WhereClause
    {
        public string FieldName { get; set; }
        public WhereClauseOperator Operator { get; set; }
        public object TargetValue { get; set; }
    }

    public enum DataType
    {
        String,
        Integer,
        Decimal
    }

    public class TableStructure
    {
        public string FieldName { get; set; }
        public DataType FieldDataType { get; set; }
    }

    public class TableKey
    {
        public string FieldName { get; set; }
    }
}
