// Stand-in for the DRADEVIO OpenAPI SDK, the maker's library through which the DradeVio app talks to DradeVio
// devices (setup, device information, authentication) and serves their authentication-browser
// callbacks. Only the members the DradeVio app calls, in the namespaces it imports. Instead of the device's
// OpenAPI it speaks a plain protocol with the simulated devices (stubs/Devices/src/DradeVioFace.cs):
//   app -> device: TCP to <device>:50001 (the port the device description names), one line of XML
//     in and one line out, then the connection closes:
//       <Request name="SetApplication" user="Admin" password="..." ... />
//       <Reply result="OK" ... />  or  <Reply result="NG" error="why" code="n" />
//     A setting or request object travels flattened: each of its public fields that holds a value
//     is an attribute named by its path, e.g. Browser.PrimaryLocalContents="LoginStatic.htm";
//     lists are child elements; file contents are base64 in data="...".
//   device -> app: TCP (TLS when AuthBrowserServer.Ssl) to the address and port the device was given
//     in its AuthBrowser application; one line <Event name="CounterNotify" MacAddress="..."
//     Request.Counter.CopyBlack="3" /> in, one line <Reply Response.Result="true" /> out.
// The request names and what the device does with them are listed in DradeVioFace.cs.
using System;
using System.Globalization;
using System.IO;
using System.Net.Mail;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace DRADEVIO.OpenAPISDK
{
    internal static class Wire
    {
        /// <summary>The device's OpenAPI port, used where no device description was read.</summary>
        public const int Port = 50001;

        public static XElement Request(string name)
        {
            return new XElement("Request", new XAttribute("name", name));
        }

        /// <summary>
        /// Sends one request and returns the device's reply; throws when the device does not answer.
        /// </summary>
        public static XElement Send(string address, int port, int timeout, XElement request)
        {
            using (TcpClient client = new TcpClient())
            {
                client.SendTimeout = client.ReceiveTimeout = timeout;
                if (!client.ConnectAsync(address, port).Wait(timeout))
                {
                    throw new IOException("The device " + address + " does not answer");
                }
                return Exchange(client.GetStream(), request);
            }
        }

        public static XElement Exchange(Stream stream, XElement message)
        {
            byte[] line = Encoding.UTF8.GetBytes(message.ToString(SaveOptions.DisableFormatting) + "\n");
            stream.Write(line, 0, line.Length);
            stream.Flush();
            string reply = new StreamReader(stream, Encoding.UTF8).ReadLine();
            if (reply == null)
            {
                throw new IOException("The connection closed without an answer");
            }
            return XElement.Parse(reply);
        }

        public static bool Ok(XElement reply)
        {
            return (string)reply.Attribute("result") == "OK";
        }

        /// <summary>Adds o's public fields that hold a value to e, as attributes named prefix + path.</summary>
        public static void Write(XElement e, object o, string prefix)
        {
            foreach (FieldInfo field in o.GetType().GetFields())
            {
                object value = field.GetValue(o);
                if (value == null || field.FieldType.IsArray)
                {
                    continue;
                }
                if (Leaf(field.FieldType))
                {
                    e.SetAttributeValue(prefix + field.Name, value is bool ? ((bool)value ? "true" : "false") : value.ToString());
                }
                else
                {
                    Write(e, value, prefix + field.Name + ".");
                }
            }
        }

        /// <summary>Sets o's public fields from e's attributes named prefix + path.</summary>
        public static void Read(XElement e, object o, string prefix)
        {
            foreach (FieldInfo field in o.GetType().GetFields())
            {
                Type type = field.FieldType;
                if (type.IsArray)
                {
                    continue;
                }
                if (Leaf(type))
                {
                    XAttribute a = e.Attribute(prefix + field.Name);
                    if (a != null)
                    {
                        field.SetValue(o, type.IsEnum ? Enum.Parse(type, a.Value) : type == typeof(Uri) ? new Uri(a.Value)
                            : type == typeof(MailAddress) ? new MailAddress(a.Value) : Convert.ChangeType(a.Value, type, CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    object value = field.GetValue(o) ?? Activator.CreateInstance(type);
                    Read(e, value, prefix + field.Name + ".");
                    field.SetValue(o, value);
                }
            }
        }

        private static bool Leaf(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Uri) || type == typeof(MailAddress);
        }
    }
}
