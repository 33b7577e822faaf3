/*
 * SQL Server error numbers, as found in SqlException.Number, so callers can recognise duplicate
 * keys, existing objects and constraint failures by number.
 */
namespace ELDANOR.Common
{
    public enum SQLExceptionNumbers
    {
        InvalidColumnName = 207,
        InvalidObjectName = 208,
        DuplicateKey = 2601,
        DuplicateKeyConstraint = 2627,
        SpecifiedMoreThanOnce = 264,
        ColumnIsNotUnique = 2705,
        IndexExists = 1913,
        AllreadyHasDefault = 1781,
        ForeignKeyConstraintExists = 2714,
        ForeignKeyConstraintViolation = 547
    }
}
