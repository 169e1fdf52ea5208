using System;
using System.Collections;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;


namespace RegClient
{
    /// <summary>
    /// This class creates the list the Last IP Used list where a copy of the 20 last ips used is keept
    /// </summary>
    public class LastIPUsed
    {
        private ArrayList IPList; //List of IPs
        /// <summary>
        /// When the list is full, Add removes the oldest entry (index 0) before appending, so a
        /// full list keeps its length. An address already present is neither added again nor
        /// moved.
        /// </summary>
        private int MAXITEMS = 20;  //Max items we want to hold in the list
        /// <summary>
        /// The list is saved per user under the roaming application data folder.
        /// </summary>
        private string filepath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Obrefen\\EIPIPList.xml";

        public LastIPUsed()
        {
            // Any failure opening or deserializing the file is swallowed, so a bad file never
            // stops construction; the list then starts empty.
            try
            {
                //If file exists
                if (File.Exists(filepath))
                {
                    //Then retreieve the items
                    FileStream myFileStream = new FileStream(filepath, FileMode.Open);
                    // XmlSerializer writes each ArrayList entry with its type, so string addresses
                    // read back as strings.
                    XmlSerializer ser = new XmlSerializer(typeof(ArrayList));

                    //Get the array list from xml serialized input
                    IPList = (ArrayList)ser.Deserialize(myFileStream);

                    myFileStream.Close();
                }
                else
                {
                    //Create the empty array
                    IPList = new ArrayList();
                }
            }
            catch (Exception)
            {
                IPList = new ArrayList();
            }
        }

        /// <summary>
        /// Nothing reaches disk until this is called, and changes made since construction are
        /// otherwise lost.
        /// </summary>
        public void FinishLastIPUsed()
        {
            //Serialize the IP ArrayList
            //Check if directory exists
            if (!Directory.Exists(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Obrefen"))
                Directory.CreateDirectory(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Obrefen");

            XmlSerializer ser = new XmlSerializer(typeof(ArrayList));
            // The folder check above is needed because FileMode.Create fails when the directory is
            // missing. It also truncates an existing file before the list is written.
            FileStream myFileStream = new FileStream(filepath, FileMode.Create, FileAccess.ReadWrite);
            ser.Serialize(myFileStream, IPList);
            myFileStream.Close();
        }


        /// <summary>
        /// Returns the live list, not a copy, so changes made by the caller are saved by
        /// FinishLastIPUsed.
        /// </summary>
        public ArrayList getLastIPList()
        {
            //Return the list of IPs
            return IPList;
        }

        /// <summary>
        /// Adds an IP address to the list of Last IPs Used
        /// </summary>
        /// <param name="ipAddress">IP address to add</param>
        public void Add(string ipAddress)
        {
            //Check if the IPAddress already exists in the IP List, if it does, dont add
            if (!IPList.Contains(ipAddress))
            {
                //Check if the ipList is full, if so delete the oldest item in the list before adding
                if (IPList.Count >= MAXITEMS)
                    IPList.RemoveAt(0);

                //Add the new IPAddress
                IPList.Add(ipAddress);
            }
        }
    }
}
