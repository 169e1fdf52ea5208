using System;
using System.Data;
using System.IO;
using System.Linq;

namespace ValdaRex
{
    /// <summary>
    /// The accounting data, kept in one XML file (Acct.xml) in the folder given to Initialize and
    /// written after each change. A new file starts with account 1, the account the device's
    /// requests are answered for.
    /// </summary>
    public class AcctDALC
    {
        private AcctDs ds = new AcctDs();
        private string file;

        public void Initialize(string path)
        {
            Directory.CreateDirectory(path);
            file = Path.Combine(path, "Acct.xml");
            if (File.Exists(file))
            {
                ds.ReadXml(file, XmlReadMode.IgnoreSchema);
            }
            if (ds.ACCOUNT.Rows.Count == 0)
            {
                AcctDs.ACCOUNTRow account = (AcctDs.ACCOUNTRow)ds.ACCOUNT.NewRow();
                account.ACCOUNT_NB = 1;
                ds.ACCOUNT.Rows.Add(account);
                Save();
            }
        }

        /// <summary>
        /// Removes the device and its ACLs.
        /// </summary>
        public void DeleteMfp(string uuid)
        {
            lock (ds)
            {
                foreach (DataRow row in ds.MFP.Rows.Cast<DataRow>().Concat(ds.ACL.Rows.Cast<DataRow>()).Where(r => (string)r["UUID"] == uuid).ToList())
                {
                    row.Table.Rows.Remove(row);
                }
                Save();
            }
        }

        public void AddMfp(string uuid, string address, string webServiceUrl, string port, string model, string location, string macAddress,
            string serialNumber, string acl, string limits, string credentials, string counters)
        {
            lock (ds)
            {
                ds.MFP.Rows.Add(uuid, address, webServiceUrl, port, model, location, macAddress, serialNumber, acl, limits, credentials, counters);
                Save();
            }
        }

        public void AddAcl(string uuid, uint accountNb, string acl)
        {
            lock (ds)
            {
                ds.ACL.Rows.Add(uuid, accountNb, acl);
                Save();
            }
        }

        /// <summary>
        /// The device that last said Hello from the address, or null.
        /// </summary>
        public DataRow GetMfp(string address)
        {
            lock (ds)
            {
                return ds.MFP.Rows.Cast<DataRow>().LastOrDefault(r => (string)r["ADDRESS"] == address);
            }
        }

        public AcctDs GetAccounts()
        {
            return ds;
        }

        public AcctDs.ACCOUNTRow GetAccountRow(uint accountNb)
        {
            return ds.ACCOUNT.FindByACCOUNT_NB(accountNb);
        }

        private void Save()
        {
            ds.WriteXml(file, XmlWriteMode.IgnoreSchema);
        }
    }
}
