using System;
using System.Collections.Generic;
using System.Xml;

namespace RenreRia
{
    /// <summary>
    /// Reads the back end's replies (MOMEAI documents from PrintReleaseFunction). An empty or
    /// unreadable reply counts as a failure.
    /// </summary>
    public class XMLParser
    {
        /// <summary>
        /// True when the LoginResultWithBudget reply carries RESULT type="success". The back end
        /// echoes the request's MAC, so macAddress is not compared.
        /// </summary>
        public static bool LoginResultWithBudget(string input, string macAddress)
        {
            return Result(input, "LoginResultWithBudget");
        }

        /// <summary>
        /// True when the LogoutResult reply carries RESULT type="success".
        /// </summary>
        public static bool LogoutResult(string input, string macAddress)
        {
            return Result(input, "LogoutResult");
        }

        /// <summary>
        /// The texts of a SendLanguageStrings reply by code, e.g. "45025" gives "Please wait...".
        /// </summary>
        public static Dictionary<string, string> GetLangResult(string input)
        {
            Dictionary<string, string> texts = new Dictionary<string, string>();
            GetLangResult(input, ref texts);
            return texts;
        }

        /// <summary>
        /// Adds the texts of a SendLanguageStrings reply to texts; a code already there is replaced.
        /// </summary>
        public static void GetLangResult(string input, ref Dictionary<string, string> texts)
        {
            XmlDocument doc = Load(input, "SendLanguageStrings");
            if (doc == null)
            {
                return;
            }
            foreach (XmlElement text in doc.DocumentElement.SelectNodes("STRING"))
            {
                texts[text.GetAttribute("code")] = text.InnerText;
            }
        }

        private static bool Result(string input, string message)
        {
            XmlDocument doc = Load(input, message);
            XmlElement result = doc == null ? null : (XmlElement)doc.DocumentElement.SelectSingleNode("RESULT");
            return result != null && result.GetAttribute("type").Equals("success", StringComparison.InvariantCultureIgnoreCase);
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
