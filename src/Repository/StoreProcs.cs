/*
 * Generates C# source for a data-access class from a database catalog and writes it to a
 * TextWriter. Render checks the catalog connection, then writes a header, the namespace, and a
 * class holding the connection string. It then writes one method per stored procedure and three
 * fixed helpers that run raw query text. FormatParameters builds each generated method's
 * signature, and EscapeLiteral prepares the connection string for a quoted literal. Render stores
 * its writer in a field that every later write goes through.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using DatabaseCatalogReader;

public class RenderClass
{
    /// <summary>
    /// Assigned at the start of each Render call and left set afterwards.
    /// </summary>
    private TextWriter Writer;

    private string FormatParameters(ProcParameter[] Parameters)
    {
        int n = 0;
        StringBuilder buf = new StringBuilder();
        string sep = ", ";
        // With more than 8 parameters, each one goes on its own line indented by three tabs. For 9
        // parameters the list opens with "\n\t\t\t" and uses ",\n\t\t\t" between entries.
        if(Parameters.Length > 8)
        {
            sep = ",\n\t\t\t";
            buf.Append("\n\t\t\t");
        }
        foreach(ProcParameter parameter in Parameters)
        {
            // n counts entries already written, so the separator goes between entries and never
            // before the first.
            if(n++ > 0) buf.Append(sep);
            if(parameter.Direction == ParameterDirection.Output)
                buf.AppendFormat("out {0} {1}", parameter.ToNetType(), parameter.Name.Substring(1));
            else if(parameter.Direction == ParameterDirection.InputOutput)
                buf.AppendFormat("ref {0} {1}", parameter.ToNetType(), parameter.Name.Substring(1));
            else
                buf.AppendFormat("{0} {1}", parameter.ToNetType(), parameter.Name.Substring(1));
        }
        return buf.ToString();
    }

    /// <summary>
    /// Backslashes must be doubled before quotes are escaped. For a"b the quote pass gives a\"b,
    /// but running the passes the other way round would turn that into a\\"b, ending the literal
    /// early.
    /// </summary>
    private static string EscapeLiteral(string value)
    {
        if(value == null)
            return null;
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    public void Render(TextWriter writer)
    {
        Writer = writer;

        // Nothing is written to the writer when there is no connection, because the exception is
        // thrown first.
        DatabaseCatalog cat = new DatabaseCatalog();
        if(!cat.IsConnected())
            throw new ApplicationException("No connection to database");
        string namespaceName = "AlmeVo.Repository.Module.Sql";
        // The catalog name serves as both the generated class name and its constructor name, so
        // the two always match.
        string name = cat.Name;

        Writer.Write("/* \r\n" +
            "    This file was created by a code generation tool.\r\n" +
            "    Do not modify it.\r\n" +
            "*/ \r\n" +
            "\r\n" +
            "using System;\r\n" +
            "using System.Data;\r\n" +
            "using System.Data.SqlClient;\r\n" +
            "using System.Xml;\r\n" +
            "using System.Xml.XPath;\r\n" +
            "\r\n" +
            "\r\n" +
            "namespace ");
        Writer.Write(namespaceName);
        Writer.Write("\r\n{\r\n    public class ");
        Writer.Write(name);
        Writer.Write("\r\n    { \r\n        string connString = \"");
        Writer.Write(EscapeLiteral(cat.ConnectionString));
        Writer.Write("\";\r\n" +
            "        SqlConnection GetSqlConnection()\r\n" +
            "        { \r\n" +
            "            return new SqlConnection(connString);\r\n" +
            "        }\r\n" +
            "        \r\n" +
            "        public ");
        Writer.Write(name);
        Writer.Write("()\r\n" +
            "        { \r\n" +
            "        }\r\n" +
            "        \r\n");

        // Four strings shape each generated method. The defaults give a void method that calls
        // ExecuteNonQuery inside using(conn).
        foreach(SqlStoredProcedure proc in cat.GetStoredProcedures())
        {
            string ret = "void";
            string after = null;
            string execstmt = "cmd.ExecuteNonQuery();";
            string use = "using(conn)";
            // The reader case drops the using wrapper so the connection stays open for the
            // returned reader. CommandBehavior.CloseConnection closes the connection once the
            // caller closes that reader.
            if(proc.ExecuteType == ExecuteType.SqlReader)
            {
                ret = "SqlDataReader";
                execstmt = "SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);";
                after = "return reader;";
                use = "";
            }
            else if(proc.ExecuteType == ExecuteType.XmlReader)
            {
                ret = "XmlReader";
                // The XML result is loaded fully into an XPathDocument. The returned navigator
                // reader therefore does not need the connection that the using block disposes.
                execstmt = "XmlReader reader; using(XmlReader xml = cmd.ExecuteXmlReader()) reader = new XPathDocument(xml, XmlSpace.Preserve).CreateNavigator().ReadSubtree();";
                after = "return reader;";
            }
            else if(proc.ExecuteType == ExecuteType.Scalar)
            {
                ret = "object";
                execstmt = "object scalar = cmd.ExecuteScalar();";
                after = "return scalar;";
            }

            Writer.Write("\r\n        public ");
            Writer.Write(ret);
            Writer.Write(" ");
            Writer.Write(proc.Name);
            Writer.Write("(");
            Writer.Write(FormatParameters(proc.GetParameters()));
            Writer.Write(")\r\n" +
                "        {\r\n" +
                "            SqlConnection conn = GetSqlConnection();\r\n" +
                "            " + use + "\r\n" +
                "            { \r\n" +
                "                if(conn.State == ConnectionState.Closed)\r\n" +
                "                    conn.Open();\r\n" +
                "                    \r\n" +
                "                SqlCommand cmd = new SqlCommand(\"");
            Writer.Write(proc.Name);
            Writer.Write("\", conn);\r\n" +
                "                cmd.CommandType = CommandType.StoredProcedure; SqlParameter param;\r\n");

            // Each parameter becomes a SqlParameter with its catalog name, type and length. The
            // direction enum value is written by name, for example InputOutput.
            foreach(ProcParameter parameter in proc.GetParameters())
            {
                Writer.Write("\r\n                param = new SqlParameter(\"");
                Writer.Write(parameter.Name);
                Writer.Write("\", SqlDbType.");
                Writer.Write(parameter.Type);
                Writer.Write(", ");
                Writer.Write(parameter.Length);
                Writer.Write(");\r\n" +
                    "                cmd.Parameters.Add(param);\r\n" +
                    "                param.Direction = ParameterDirection.");
                Writer.Write(parameter.Direction);
                Writer.Write(";\r\n");
                // Output-only parameters send no value. Input and InputOutput parameters take the
                // value of the method argument of the same trimmed name.
                if(parameter.Direction != ParameterDirection.Output)
                {
                    Writer.Write("                param.Value = ");
                    Writer.Write(parameter.Name.Substring(1));
                    Writer.Write(";\r\n");
                }
            }

            Writer.Write("\r\n" +
                "                // execute the stored procedure\r\n" +
                "                ");
            Writer.Write(execstmt);
            Writer.Write("\r\n                \r\n");

            // Runs after execution and copies every parameter whose direction is not Input back
            // into its like-named argument. Each value is cast to the parameter's .NET type.
            foreach(ProcParameter parameter in proc.GetParameters())
            if(parameter.Direction != ParameterDirection.Input)
            {
                Writer.Write(" ");
                Writer.Write("                ");
                Writer.Write(parameter.Name.Substring(1));
                Writer.Write(" = (");
                Writer.Write(parameter.ToNetType());
                Writer.Write(")cmd.Parameters[\"");
                Writer.Write(parameter.Name);
                Writer.Write("\"].Value;\r\n");
            }

            // Only the reader, XML and scalar variants set after; the void variant ends without a
            // return.
            if(after != null)
            {
                Writer.Write("\r\n                ");
                Writer.Write(after);
                Writer.Write("\r\n");
            }

            // Closes the using block (or the plain block in the reader case) and then the method.
            Writer.Write("            }\r\n        }\r\n");
        }

        // Appends three general helpers that take raw query text and mirror the reader, XML and
        // scalar patterns above. GetReader has no using, so its connection lives until the
        // returned reader is closed.
        Writer.Write("\r\n" +
            "\t\tpublic SqlDataReader GetReader(string query)\r\n" +
            "\t\t{\r\n" +
            "\t\t    SqlConnection conn = GetSqlConnection();\r\n" +
            "            {\r\n" +
            "\t\t\t\tif(conn.State == ConnectionState.Closed)\r\n" +
            "\t\t\t\t\tconn.Open();\r\n" +
            "\t\t\t\tSqlCommand cmd = new SqlCommand(query, conn);\r\n" +
            "\t\t\t\treturn cmd.ExecuteReader(CommandBehavior.CloseConnection);\r\n" +
            "\t\t\t}\r\n" +
            "\t\t} \r\n" +
            "\t\t            \r\n" +
            "\t\tpublic XmlReader GetXmlReader(string query)\r\n" +
            "\t\t{\r\n" +
            "\t\t    SqlConnection conn = GetSqlConnection();\r\n" +
            "            using(conn)\r\n" +
            "            {\r\n" +
            "\t\t\t\tif(conn.State == ConnectionState.Closed)\r\n" +
            "\t\t\t\t\tconn.Open();\r\n" +
            "\t\t\t\tSqlCommand cmd = new SqlCommand(query, conn);\r\n" +
            "\t\t\t\treturn new XPathDocument(cmd.ExecuteXmlReader(), XmlSpace.Preserve).CreateNavigator().ReadSubtree();\r\n" +
            "\t\t\t}\r\n" +
            "\t\t}\r\n" +
            "\t\t\r\n" +
            "\t\tpublic object GetScalar(string query)\r\n" +
            "\t\t{\r\n" +
            "\t\t    SqlConnection conn = GetSqlConnection();\r\n" +
            "            using(conn)\r\n" +
            "            {\r\n" +
            "\t\t\t\tif(conn.State == ConnectionState.Closed)\r\n" +
            "\t\t\t\t\tconn.Open();\r\n" +
            "\t\t\t\tSqlCommand cmd = new SqlCommand(query, conn);\r\n" +
            "\t\t\t\treturn cmd.ExecuteScalar();\r\n" +
            "\t\t\t}\r\n" +
            "\t\t}                    \r\n" +
            "    }\r\n" +
            "}\r\n");
    }

    /// <summary>
    /// Writer stays null until Render is called.
    /// </summary>
    public RenderClass()
    {
    }
}
