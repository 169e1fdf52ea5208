// Stand-in for LumenWorks.Framework.IO.Csv.CsvReader (LumenWorks' CSV reader, not served here),
// with the members the console's user import calls. Reads comma separated records: a field in double
// quotes may hold commas, line breaks and doubled quotes; the first record may name the fields,
// which are then looked up by name, ignoring case. Unquoted fields are trimmed; blank lines are skipped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LumenWorks.Framework.IO.Csv
{
    public class CsvReader : IDisposable
    {
        private readonly TextReader reader;
        private readonly Dictionary<string, int> indexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private string[] headers = new string[0];
        private string[] record;

        public CsvReader(TextReader reader, bool hasHeaders)
        {
            this.reader = reader;
            if (hasHeaders && (headers = ReadRecord()) != null)
            {
                for (int i = 0; i < headers.Length; i++)
                    indexes[headers[i]] = i;
            }
            headers = headers ?? new string[0];
        }

        public string[] GetFieldHeaders()
        {
            return headers;
        }

        /// <summary>Moves to the next record; false at the end of the data.</summary>
        public bool ReadNextRecord()
        {
            record = ReadRecord();
            return record != null;
        }

        /// <summary>The current record's field under that header ("" when the record is short).</summary>
        public string this[string field]
        {
            get
            {
                int index;
                if (record == null)
                    throw new InvalidOperationException("No current record.");
                if (!indexes.TryGetValue(field, out index))
                    throw new ArgumentException("'" + field + "' field header not found.", "field");
                return index < record.Length ? record[index] : "";
            }
        }

        private string[] ReadRecord()
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false, wasQuoted = false, any = false;
            int c;
            while ((c = reader.Read()) >= 0)
            {
                if (quoted)
                {
                    if (c != '"')
                        field.Append((char)c);
                    else if (reader.Peek() == '"')
                        field.Append((char)reader.Read());
                    else
                        quoted = false;
                }
                else if (c == '"')
                {
                    quoted = wasQuoted = any = true;
                }
                else if (c == ',')
                {
                    fields.Add(wasQuoted ? field.ToString() : field.ToString().Trim());
                    field.Length = 0;
                    wasQuoted = false;
                    any = true;
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && reader.Peek() == '\n')
                        reader.Read();
                    if (any || field.Length > 0)
                        break;
                }
                else
                {
                    field.Append((char)c);
                    any = true;
                }
            }
            if (!any && field.Length == 0)
                return null;
            fields.Add(wasQuoted ? field.ToString() : field.ToString().Trim());
            return fields.ToArray();
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
