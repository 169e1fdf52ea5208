/*
 * Posts an XML string as UTF-8 text/xml over HTTP. Two of the three variants return the response
 * body decoded as UTF-8. All three build the same request and differ only in what a caller sees.
 * WebServiceCall returns null on any failure. SendRequest returns an empty string on failure.
 * SendResponse returns nothing and never reads the reply body.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Web;

public class WebRequestHandler
{
	public WebRequestHandler()
	{
	}

    public static String WebServiceCall(String input, String webServiceURL) {
        try {
            Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(input);
            HttpWebRequest objRequest = (HttpWebRequest)System.Net.WebRequest.Create(webServiceURL);
            objRequest.Method = "POST";
            objRequest.ContentType = "text/xml";
            // ContentLength is the byte count after UTF-8 encoding, not input.Length. For example,
            // "é" is one char but two bytes.
            objRequest.ContentLength = bytes.Length;
            System.IO.Stream objRequestStrm = objRequest.GetRequestStream();
            objRequestStrm.Write(bytes, 0, bytes.Length);
            objRequestStrm.Close();
            // GetResponse throws WebException on an HTTP error status. Such replies therefore
            // reach the catch and yield null instead of the error body.
            HttpWebResponse objResponse = (HttpWebResponse)objRequest.GetResponse();
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding("UTF-8");
            StreamReader objStream = new StreamReader(objResponse.GetResponseStream(), enc);
            String outxml = objStream.ReadToEnd();
            objStream.Close();
            objResponse.Close();
            return outxml;
        } catch {
            // A null result marks any failure, such as a bad URL, a refused connection or an error
            // status, and keeps it apart from an empty reply body.
            return null;
        }
    }

    public static String SendRequest(String inputxml, String webServiceURL) {
        // Starts empty, so a failure at any step returns "", which a caller cannot tell apart from
        // an empty reply.
        String outxml = "";
        try {
            Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(inputxml);
            HttpWebRequest objRequest = (HttpWebRequest)System.Net.WebRequest.Create(webServiceURL
            );
            objRequest.Method = "POST";
            objRequest.ContentType = "text/xml";
            objRequest.ContentLength = bytes.Length;
            System.IO.Stream objRequestStrm = objRequest.GetRequestStream();
            objRequestStrm.Write(bytes, 0, bytes.Length);
            objRequestStrm.Close();
            HttpWebResponse objResponse = (HttpWebResponse)objRequest.GetResponse();
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding("UTF-8");
            StreamReader objStream = new StreamReader(objResponse.GetResponseStream(), enc);
            outxml = objStream.ReadToEnd();
            objStream.Close();
            objResponse.Close();
        }
        catch (Exception) { }
        return outxml;
    }

    public static void SendResponse(String inputxml, String webServiceURL)
    {
        try
        {
            Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(inputxml);
            HttpWebRequest objRequest = (HttpWebRequest)System.Net.WebRequest.Create(webServiceURL);
            objRequest.Method = "POST";
            objRequest.ContentType = "text/xml";
            objRequest.ContentLength = bytes.Length;
            // KeepAlive false closes the connection after this single post instead of keeping it
            // for reuse.
            objRequest.KeepAlive = false;
            System.IO.Stream objRequestStrm = objRequest.GetRequestStream();
            objRequestStrm.Write(bytes, 0, bytes.Length);
            objRequestStrm.Close();
            // The response is closed without being read, so the reply body is discarded.
            objRequest.GetResponse().Close();
        }
        catch (Exception) { }
    }
}
