using System;
using System.Collections.Generic;
using System.Xml;

namespace ValdaRex
{
    /// <summary>
    /// Reads the MOMEAI answers of the print release server. Element names are the server's
    /// (upper case); a missing or broken answer gives "" or an empty list.
    /// </summary>
    public class XMLParser
    {
        /// <summary>
        /// Puts the identified user into the device's logon details and returns the user's id, or
        /// the RESULT type ("fail") when the user is not known.
        /// </summary>
        public static string UserIdentificationResult(string input, DeviceInformation deviceInfo)
        {
            try
            {
                XmlElement root = Load(input);
                LogonDetails logonDetails = new LogonDetails();
                if (root["RESULT"] != null)
                {
                    logonDetails.ErrorMsg = root["RESULT"].InnerText;
                    deviceInfo.LogonDetails = logonDetails;
                    return root["RESULT"].GetAttribute("type");
                }
                XmlElement user = root["USER"];
                logonDetails.UserID = user.GetAttribute("id");
                logonDetails.FullName = Text(user, "NAME");
                logonDetails.Email = Text(user, "EMAIL");
                logonDetails.ForceCCSelection = Text(user, "FORCECCSELECTION");
                deviceInfo.LogonDetails = logonDetails;
                return logonDetails.UserID;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// The same for a card learnt with the user's credentials.
        /// </summary>
        public static string AutoLearnResults(string input, DeviceInformation deviceInfo)
        {
            return UserIdentificationResult(input, deviceInfo);
        }

        /// <summary>
        /// The RESULT type: "success" or "fail".
        /// </summary>
        public static string LoginResultWithBudget(string input)
        {
            try
            {
                return Load(input)["RESULT"].GetAttribute("type");
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static List<ApplicationSettings.JOB_INFO> GetJobListResult(string input, out int totalElements)
        {
            List<ApplicationSettings.JOB_INFO> jobList = new List<ApplicationSettings.JOB_INFO>();
            totalElements = 0;
            try
            {
                XmlElement printJobs = Load(input)["PRINTJOBS"];
                totalElements = int.Parse(printJobs.GetAttribute("totalElements"));
                foreach (XmlElement printJob in printJobs.GetElementsByTagName("PRINTJOB"))
                {
                    ApplicationSettings.JOB_INFO job = new ApplicationSettings.JOB_INFO();
                    job.JobId = printJob.GetAttribute("id");
                    job.pUserName = Text(printJob, "USER");
                    job.pDocument = Text(printJob, "NAME");
                    job.TotalPages = Text(printJob, "PAGES");
                    job.Submitted = Text(printJob, "SUBMITTED");
                    jobList.Add(job);
                }
            }
            catch (Exception)
            {
            }
            return jobList;
        }

        /// <summary>
        /// Keeps the strings (by code) for the device named in the answer, replacing any it had.
        /// </summary>
        public static void SendLanguageStrings(string input)
        {
            try
            {
                XmlElement root = Load(input);
                Dictionary<string, string> strings = new Dictionary<string, string>();
                foreach (XmlElement str in root.GetElementsByTagName("STRING"))
                {
                    strings[str.GetAttribute("code")] = str.InnerText;
                }
                ApplicationSettings.LangStrings[root.GetAttribute("deviceid")] = strings;
            }
            catch (Exception)
            {
            }
        }

        private static XmlElement Load(string input)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(input);
            return doc.DocumentElement;
        }

        private static string Text(XmlElement parent, string name)
        {
            return parent[name] == null ? "" : parent[name].InnerText;
        }
    }
}
