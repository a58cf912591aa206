/*
 * Renders the generated repository code against a live MySQL database through MySqlConnector and
 * checks fragments of the output text. One test needs a database holding the expected procedures.
 * The other points at a port that should not answer and expects the render to fail.
 */
using System;
using System.IO;
using Xunit;

public class RenderClassTests
{
    /// <summary>
    /// The whole string must appear verbatim inside the generated connString literal.
    /// </summary>
    private const string StandIn = "Server=localhost;Database=AlmeVo;User ID=almevo;Password=almevo";

    private static string Render(string connection)
    {
        // DatabaseCatalog's constructor reads these process-wide variables, so they have to be set
        // before each render. Because they are shared, both tests rewrite both variables.
        Environment.SetEnvironmentVariable("CATALOG_PROVIDER", "MySqlConnector.MySqlConnectorFactory, MySqlConnector");
        Environment.SetEnvironmentVariable("CATALOG_CONNECTION", connection);
        StringWriter writer = new StringWriter();
        new RenderClass().Render(writer);
        // Newlines are normalized so that the "\n" in the assertions holds whatever newline the
        // platform writes.
        return writer.ToString().Replace("\r\n", "\n");
    }

    [Fact]
    public void RendersOneMethodPerStoredProcedure()
    {
        string code = Render(StandIn);
        // These assertions need a reachable database that contains procedures such as GetUsers,
        // DeactivateUser, AddUser, GetUsersXml, SaveUser and Deposit.
        Assert.Contains("namespace AlmeVo.Repository.Module.Sql\n{\n    public class AlmeVo\n", code);
        Assert.Contains("string connString = \"" + StandIn + "\";", code);
        Assert.Contains("public SqlDataReader GetUsers(string userCity)", code);
        Assert.Contains("public void DeactivateUser(int userId, out int changed)", code);
        Assert.Contains("public object AddUser(string userName, string userEmail)", code);
        Assert.Contains("public XmlReader GetUsersXml()", code);
        Assert.Contains("new SqlParameter(\"@userEmail\", SqlDbType.VarChar, 100);", code);
        // The expected output shows that an output parameter is added to the command before its
        // Direction is set.
        Assert.Contains("new SqlParameter(\"@changed\", SqlDbType.Int, 0);\n                cmd.Parameters.Add(param);\n"
            + "                param.Direction = ParameterDirection.Output;", code);
        Assert.Contains("changed = (int)cmd.Parameters[\"@changed\"].Value;", code);
        // The exact whitespace, with tabs and spaces mixed, is part of what is checked, so any
        // change to the template's indentation breaks these assertions.
        Assert.Contains("public void SaveUser(\n\t\t\tint userId,\n\t\t\tstring userName,", code);
        Assert.Contains("\t\t\tDateTime userBorn,\n\t\t\tbool userActive,\n\t\t\tdecimal userBalance)", code);
        Assert.Contains("public void Deposit(int userId, ref object amount)", code);
        Assert.Contains("ParameterDirection.InputOutput;\n                param.Value = amount;", code);
        Assert.Contains("amount = (object)cmd.Parameters[\"@amount\"].Value;", code);
        Assert.Contains("GetUsers(string userCity)\n        {\n            SqlConnection conn = GetSqlConnection();\n            \n", code);
        Assert.Contains("reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);", code);
        Assert.Contains("using(XmlReader xml = cmd.ExecuteXmlReader()) reader = new XPathDocument(", code);
        Assert.Contains("GetReader(string query)\n\t\t{\n\t\t    SqlConnection conn = GetSqlConnection();\n            {\n", code);
        Assert.Contains("return cmd.ExecuteReader(CommandBehavior.CloseConnection);", code);
        Assert.Contains("return new XPathDocument(cmd.ExecuteXmlReader(), XmlSpace.Preserve)", code);
    }

    [Fact]
    public void ThrowsWhenNoDatabaseAnswers()
    {
        // Nothing is expected to listen on port 1 of localhost, so the connection stays closed and
        // rendering must throw this exception.
        ApplicationException error = Assert.Throws<ApplicationException>(() => Render("Server=localhost;Port=1;Database=AlmeVo"));
        Assert.Equal("No connection to database", error.Message);
    }
}
