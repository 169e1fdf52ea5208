/*
 * Posts an XML string, encoded as UTF-8 with content type text/xml, to a web service URL.
 * SendRequest returns the response body read as UTF-8. SendResponse closes the response without
 * reading it. Both methods swallow every exception, so a failure shows up only as an empty string
 * from SendRequest, and as nothing at all from SendResponse.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

namespace PrintRelease_DradeVio
{
    public class WebRequestHandler
    {
        public WebRequestHandler()
        {
        }

        public static string SendRequest(string inputxml, string webServiceURL)
        {
            string xmlResponse = "";
            
            try
            {
                //Created the WebRequest object
                byte[] buffer = Encoding.UTF8.GetBytes(inputxml);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(webServiceURL);
                webRequest.Method = "POST";
                webRequest.ContentType = "text/xml";
                //Send the request
                webRequest.ContentLength = buffer.Length;
                Stream postData = webRequest.GetRequestStream();
                postData.Write(buffer, 0, buffer.Length);
                postData.Close();

                //get the response
                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();

                Encoding encode = Encoding.GetEncoding("UTF-8");
                StreamReader reader = new StreamReader(webResponse.GetResponseStream(), encode);
                xmlResponse = reader.ReadToEnd();

                reader.Close();
                webResponse.Close();
            }
            catch (Exception) { }

            // Stays empty if any step above threw, including GetResponse, which throws a
            // WebException on an HTTP error status.
            return xmlResponse;
        }

        public static void SendResponse(string inputxml, string webServiceURL)
        {
            try
            {
                //Created the WebRequest object
                byte[] buffer = Encoding.UTF8.GetBytes(inputxml);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(webServiceURL);
                webRequest.Method = "POST";
                webRequest.ContentType = "text/xml";
                //Send the request
                webRequest.ContentLength = buffer.Length;
                Stream postData = webRequest.GetRequestStream();
                postData.Write(buffer, 0, buffer.Length);
                postData.Close();
                // Fetching and then closing the response waits for the server to answer and frees
                // the connection, without reading the body.
                webRequest.GetResponse().Close();
            }
            catch (Exception) { }
        }
    }
}
