/*
 * Holds a procedure's name and parameters and, from its body text, guesses how its results should
 * be read.
 */
using System.Text.RegularExpressions;

namespace DatabaseCatalogReader
{
    public class SqlStoredProcedure
    {
        private ProcParameter[] Parameters;

        public string Name { get; }
        public ExecuteType ExecuteType { get; }

        public SqlStoredProcedure(string name, string text, ProcParameter[] parameters)
        {
            Name = name;
            Parameters = parameters;
            // A missing body becomes empty text, which matches none of the patterns and yields
            // NonQuery.
            text = text ?? "";
            // The checks run from most to least specific. "FOR XML" wins even when a SELECT ...
            // FROM is present, "SELECT id FROM t" gives SqlReader, and "SELECT @@IDENTITY" with no
            // FROM gives Scalar.
            if(Regex.IsMatch(text, @"\bFOR\s+XML\b", RegexOptions.IgnoreCase))
                ExecuteType = ExecuteType.XmlReader;
            else if(Regex.IsMatch(text, @"\bSELECT\b[\s\S]*\bFROM\b", RegexOptions.IgnoreCase))
                ExecuteType = ExecuteType.SqlReader;
            else if(Regex.IsMatch(text, @"\bSELECT\b", RegexOptions.IgnoreCase))
                ExecuteType = ExecuteType.Scalar;
            else
                ExecuteType = ExecuteType.NonQuery;
        }

        public ProcParameter[] GetParameters()
        {
            return Parameters;
        }
    }
}
