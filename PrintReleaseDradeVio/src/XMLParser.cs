using System;
using System.Collections.Generic;
using System.Xml;

namespace PrintRelease_DradeVio
{
    /// <summary>
    /// Reads the print release server's replies (MOMEAI documents from PrintReleaseFunction). An
    /// empty or unreadable reply counts as a failure.
    /// </summary>
    public class XMLParser
    {
        /// <summary>
        /// Puts the identified user into the device's logon details and returns "success"; returns
        /// "fail" and leaves them as they are when the server does not know the user.
        /// </summary>
        public static string UserIdentificationResult(string input, DeviceInformation deviceInfo)
        {
            return Identified(input, "UserIdentificationResult", deviceInfo);
        }

        /// <summary>
        /// The same for the reply to AutoLearnCardWithCredentials, where the server has also kept
        /// the card last seen at the device for the user.
        /// </summary>
        public static string AutoLearnResults(string input, DeviceInformation deviceInfo)
        {
            return Identified(input, "AutoLearnResults", deviceInfo);
        }

        /// <summary>
        /// The RESULT type of a LoginResultWithBudget reply: "success", or "fail".
        /// </summary>
        public static string LoginResultWithBudget(string input)
        {
            XmlDocument doc = Load(input, "LoginResultWithBudget");
            XmlElement result = doc == null ? null : (XmlElement)doc.DocumentElement.SelectSingleNode("RESULT");
            return result == null ? "fail" : result.GetAttribute("type");
        }

        /// <summary>
        /// The jobs of a GetJobListResult reply, in its order; totalElements is the number of the
        /// user's held jobs on the server, of which the reply carries one page.
        /// </summary>
        public static List<ApplicationSettings.JOB_INFO> GetJobListResult(string input, out int totalElements)
        {
            List<ApplicationSettings.JOB_INFO> jobs = new List<ApplicationSettings.JOB_INFO>();
            totalElements = 0;
            XmlDocument doc = Load(input, "GetJobListResult");
            XmlElement list = doc == null ? null : (XmlElement)doc.DocumentElement.SelectSingleNode("PRINTJOBS");
            if (list == null)
            {
                return jobs;
            }
            int.TryParse(list.GetAttribute("totalElements"), out totalElements);
            foreach (XmlElement job in list.SelectNodes("PRINTJOB"))
            {
                ApplicationSettings.JOB_INFO info = new ApplicationSettings.JOB_INFO();
                info.JobId = job.GetAttribute("id");
                info.pUserName = Text(job, "USER");
                info.pDocument = Text(job, "NAME");
                info.Format = Text(job, "FORMAT");
                uint.TryParse(Text(job, "PAGES"), out info.TotalPages);
                info.Color = Text(job, "COLOR");
                info.Price = Text(job, "PRICE");
                info.Submitted = Text(job, "SUBMITTED");
                jobs.Add(info);
            }
            return jobs;
        }

        /// <summary>
        /// Keeps the texts of a SendLanguageStrings reply by code as the string table of the device
        /// named in deviceid, replacing the one it had; "success", or "fail".
        /// </summary>
        public static string SendLanguageStrings(string input)
        {
            XmlDocument doc = Load(input, "SendLanguageStrings");
            if (doc == null)
            {
                return "fail";
            }
            Dictionary<string, string> strings = new Dictionary<string, string>();
            foreach (XmlElement text in doc.DocumentElement.SelectNodes("STRING"))
            {
                strings[text.GetAttribute("code")] = text.InnerText;
            }
            ApplicationSettings.LangStrings[doc.DocumentElement.GetAttribute("deviceid")] = strings;
            return "success";
        }

        private static string Identified(string input, string message, DeviceInformation deviceInfo)
        {
            XmlDocument doc = Load(input, message);
            XmlElement user = doc == null ? null : (XmlElement)doc.DocumentElement.SelectSingleNode("USER");
            if (user == null)
            {
                return "fail";
            }
            LogonDetails details = new LogonDetails();
            details.UserID = user.GetAttribute("id");
            details.FullName = Text(user, "NAME");
            details.Email = Text(user, "EMAIL");
            details.ForceCCSelection = Text(user, "FORCECCSELECTION");
            deviceInfo.LogonDetails = details;
            return "success";
        }

        private static string Text(XmlElement parent, string name)
        {
            XmlNode node = parent.SelectSingleNode(name);
            return node == null ? "" : node.InnerText;
        }

        // The reply as a document, or null when it is not a MOMEAI document of that message.
        private static XmlDocument Load(string input, string message)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(input);
                if (doc.DocumentElement.Name.Equals("MOMEAI", StringComparison.InvariantCultureIgnoreCase)
                    && doc.DocumentElement.GetAttribute("message").Equals(message, StringComparison.InvariantCultureIgnoreCase))
                {
                    return doc;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
