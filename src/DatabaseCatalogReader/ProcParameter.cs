/*
 * Turns one INFORMATION_SCHEMA.PARAMETERS row into a typed parameter description. The constructor
 * normalizes the name, maps the textual data type onto SqlDbType and maps the mode onto
 * ParameterDirection. ToNetType then gives the C# type name used for that parameter.
 */
using System;
using System.Data;

namespace DatabaseCatalogReader
{
    public class ProcParameter
    {
        public string Name { get; }
        public SqlDbType Type { get; }
        public int Length { get; }
        public ParameterDirection Direction { get; }

        public ProcParameter(string name, string type, int length, string mode)
        {
            // Adds the "@" prefix only when it is missing, so "userId" becomes "@userId" and
            // "@userId" is unchanged.
            Name = name.StartsWith("@") ? name : "@" + name;
            // SqlDbType has no Numeric member, so "numeric" is parsed as Decimal. The parse
            // ignores case, so "varchar" matches VarChar, and any name that fails to parse falls
            // back to Variant.
            Type = Enum.TryParse(type == "numeric" ? "Decimal" : type, true, out SqlDbType parsed) ? parsed : SqlDbType.Variant;
            Length = length;
            // "IN" gives Input and "INOUT" gives InputOutput; every other mode, including "OUT",
            // gives Output.
            Direction = mode == "IN" ? ParameterDirection.Input : mode == "INOUT" ? ParameterDirection.InputOutput : ParameterDirection.Output;
        }

        public string ToNetType()
        {
            switch(Type)
            {
                case SqlDbType.Int: return "int";
                case SqlDbType.BigInt: return "long";
                case SqlDbType.SmallInt: return "short";
                case SqlDbType.TinyInt: return "byte";
                case SqlDbType.Bit: return "bool";
                case SqlDbType.Decimal:
                case SqlDbType.Money:
                case SqlDbType.SmallMoney: return "decimal";
                case SqlDbType.Float: return "double";
                case SqlDbType.Real: return "float";
                case SqlDbType.Date:
                case SqlDbType.DateTime:
                case SqlDbType.DateTime2:
                case SqlDbType.SmallDateTime: return "DateTime";
                case SqlDbType.UniqueIdentifier: return "Guid";
                case SqlDbType.Binary:
                case SqlDbType.VarBinary:
                case SqlDbType.Image:
                case SqlDbType.Timestamp: return "byte[]";
                case SqlDbType.Variant: return "object";
                // Types not listed, such as VarChar, NVarChar, Char and Xml, map to string.
                default: return "string";
            }
        }
    }
}
