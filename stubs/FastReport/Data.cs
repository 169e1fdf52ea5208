// Stand-in for FastReport.Data (part of FastReport, not served here): a report's dictionary of
// connections, each with the table data sources (a SQL query and its parameters) read from the
// report file. MsSqlDataConnection runs a query on SQL Server through System.Data.SqlClient.
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace FastReport.Data
{
    public class Dictionary
    {
        public Dictionary()
        {
            Connections = new ConnectionCollection();
        }

        public ConnectionCollection Connections { get; private set; }
    }

    public class ConnectionCollection : List<DataConnectionBase>
    {
    }

    public abstract class DataConnectionBase
    {
        private readonly List<TableDataSource> tables = new List<TableDataSource>();

        public string Name { get; set; }
        public string ConnectionString { get; set; }

        internal List<TableDataSource> Tables
        {
            get { return tables; }
        }

        internal abstract DataTable Fill(TableDataSource table, Report report);
    }

    public class MsSqlDataConnection : DataConnectionBase
    {
        internal override DataTable Fill(TableDataSource table, Report report)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                SqlCommand command = new SqlCommand(table.SelectCommand, conn);
                foreach (CommandParameter p in table.Parameters)
                {
                    // the expression names a report parameter in brackets: "[StartDate]"
                    object value = report.GetParameterValue(p.Expression.Trim('[', ']'));
                    command.Parameters.Add(p.Name, p.DataType).Value = value ?? System.DBNull.Value;
                }
                DataTable result = new DataTable(table.Name);
                new SqlDataAdapter(command).Fill(result);
                return result;
            }
        }
    }

    internal class TableDataSource
    {
        public readonly List<CommandParameter> Parameters = new List<CommandParameter>();
        public string Name;
        public string SelectCommand;
    }

    internal class CommandParameter
    {
        public string Name;
        public SqlDbType DataType;
        public string Expression;
    }
}
