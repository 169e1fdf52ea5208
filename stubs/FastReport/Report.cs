// Stand-in for FastReport's Report (a commercial reporting library, not served here), with the
// members the console's Reports page calls. A report file (.frx, XML) is read for its name and description
// (the root's ReportInfo.Name and ReportInfo.Description), its parameters (Dictionary/Parameter)
// and its data: Dictionary/MsSqlDataConnection/TableDataSource with a SelectCommand whose
// CommandParameters (Name, DataType as a SqlDbType number, Expression "[Parameter]") take the
// report's parameter values. Preparing runs the first table's query; nothing else is laid out.
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using FastReport.Data;

namespace FastReport
{
    public class ReportInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class Report
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public Report()
        {
            ReportInfo = new ReportInfo { Name = "", Description = "" };
            Dictionary = new Data.Dictionary();
        }

        public ReportInfo ReportInfo { get; private set; }
        public Data.Dictionary Dictionary { get; private set; }

        /// <summary>The rows the last Prepare got, or null.</summary>
        internal DataTable Result { get; private set; }

        /// <summary>Replaces this report with the file's.</summary>
        public void Load(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            XmlElement root = doc.DocumentElement;
            ReportInfo = new ReportInfo { Name = root.GetAttribute("ReportInfo.Name"), Description = root.GetAttribute("ReportInfo.Description") };
            Dictionary = new Data.Dictionary();
            parameters.Clear();
            Result = null;
            foreach (XmlElement p in root.SelectNodes("Dictionary/Parameter"))
                parameters[p.GetAttribute("Name")] = null;
            foreach (XmlElement c in root.SelectNodes("Dictionary/MsSqlDataConnection"))
            {
                MsSqlDataConnection connection = new MsSqlDataConnection { Name = c.GetAttribute("Name"), ConnectionString = c.GetAttribute("ConnectionString") };
                foreach (XmlElement t in c.SelectNodes("TableDataSource"))
                {
                    TableDataSource table = new TableDataSource { Name = t.GetAttribute("Name"), SelectCommand = t.GetAttribute("SelectCommand") };
                    foreach (XmlElement cp in t.SelectNodes("CommandParameter"))
                        table.Parameters.Add(new CommandParameter { Name = cp.GetAttribute("Name"), DataType = (SqlDbType)int.Parse(cp.GetAttribute("DataType")), Expression = cp.GetAttribute("Expression") });
                    connection.Tables.Add(table);
                }
                Dictionary.Connections.Add(connection);
            }
        }

        public void SetParameterValue(string complexName, object value)
        {
            parameters[complexName] = value;
        }

        internal object GetParameterValue(string complexName)
        {
            object value;
            return parameters.TryGetValue(complexName, out value) ? value : null;
        }

        /// <summary>Runs the first table's query with the parameters' values.</summary>
        internal bool Prepare()
        {
            Result = null;
            foreach (DataConnectionBase connection in Dictionary.Connections)
            {
                if (connection.Tables.Count > 0)
                {
                    Result = connection.Fill(connection.Tables[0], this);
                    return true;
                }
            }
            return false;
        }
    }
}
