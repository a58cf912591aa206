/*
 * Says how a stored procedure's results are fetched; SqlStoredProcedure picks the value.
 */
namespace DatabaseCatalogReader
{
    public enum ExecuteType
    {
        NonQuery,
        SqlReader,
        XmlReader,
        Scalar
    }
}
