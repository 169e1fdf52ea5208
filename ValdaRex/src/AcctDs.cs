/*
 * Builds the accounting data set in code: a typed ACCOUNT table keyed on a uint account number,
 * plus MFP and ACL tables whose columns are strings except ACL's ACCOUNT_NB. The ACCOUNT table's
 * row factory is overridden so NewRow and Rows.Find hand back ACCOUNTRow objects, which
 * FindByACCOUNT_NB casts to.
 */
using System;
using System.Data;

namespace ValdaRex
{
    /// <summary>
    /// The accounting data set: the accounts (ACCOUNT), the devices that said Hello (MFP, one row
    /// per device UUID) and each device's ACL per account (ACL).
    /// </summary>
    public class AcctDs : DataSet
    {
        public ACCOUNTDataTable ACCOUNT { get; private set; }
        public DataTable MFP { get; private set; }
        public DataTable ACL { get; private set; }

        public AcctDs()
        {
            DataSetName = "AcctDs";
            ACCOUNT = new ACCOUNTDataTable();
            Tables.Add(ACCOUNT);
            MFP = Tables.Add("MFP");
            foreach (string column in new string[] { "UUID", "ADDRESS", "WS_URL", "PORT", "MODEL", "LOCATION", "MAC", "SERIAL", "ACL", "LIMITS", "CREDENTIALS", "COUNTERS" })
            {
                MFP.Columns.Add(column);
            }
            // With UUID as the key, adding a second row with the same UUID throws a
            // ConstraintException.
            MFP.PrimaryKey = new DataColumn[] { MFP.Columns["UUID"] };
            ACL = Tables.Add("ACL");
            ACL.Columns.Add("UUID");
            ACL.Columns.Add("ACCOUNT_NB", typeof(uint));
            ACL.Columns.Add("ACL");
        }

        public class ACCOUNTDataTable : DataTable
        {
            public ACCOUNTDataTable() : base("ACCOUNT")
            {
                Columns.Add("ACCOUNT_NB", typeof(uint));
                // Rows.Find needs this key; without it Find throws MissingPrimaryKeyException.
                PrimaryKey = new DataColumn[] { Columns["ACCOUNT_NB"] };
            }

            public ACCOUNTRow FindByACCOUNT_NB(uint accountNb)
            {
                return (ACCOUNTRow)Rows.Find(accountNb);
            }

            protected override Type GetRowType()
            {
                return typeof(ACCOUNTRow);
            }

            /// <summary>
            /// Without this override NewRow would build a plain DataRow, and the ACCOUNTRow casts
            /// would throw InvalidCastException.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ACCOUNTRow(builder);
            }
        }

        public class ACCOUNTRow : DataRow
        {
            internal ACCOUNTRow(DataRowBuilder builder) : base(builder)
            {
            }

            public uint ACCOUNT_NB
            {
                // The cast throws InvalidCastException when the cell holds DBNull.
                get { return (uint)this["ACCOUNT_NB"]; }
                set { this["ACCOUNT_NB"] = value; }
            }
        }
    }
}
