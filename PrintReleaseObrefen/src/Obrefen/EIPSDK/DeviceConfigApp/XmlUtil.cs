/*
 * Converts between objects and XML elements with XmlSerializer, keeping one serializer per
 * combination of root type and extra types in a shared table. Serialize and Deserialize both get
 * their serializer through GetSerializer, which builds it on the first request for a combination
 * and returns the same instance after that. DeviceInfoTypes supplies the extra types needed to
 * read a device information document.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace Obrefen.EIPSDK.DeviceConfigApp
{
    /// <summary>
    /// Utility class for XML serialization / deserialization
    /// </summary>
    public class XmlUtil
    {
        /// <summary>
        /// A serializer made with extra types builds an assembly that is never unloaded, so each one
        /// is made once, for its type and extra types, and kept.
        /// </summary>
        private static readonly System.Collections.Hashtable serializers = new System.Collections.Hashtable();

        private static XmlSerializer GetSerializer(Type type, Type[] extraTypes)
        {
            // The cache key is the assembly-qualified names joined by semicolons: a type T with
            // extras A and B gives "T;A;B" in full names, and null extras give T's name alone.
            // Order counts, so A then B and B then A make two keys and two serializers.
            string key = type.AssemblyQualifiedName;
            foreach (Type extraType in extraTypes ?? new Type[0])
            {
                key += ";" + extraType.AssemblyQualifiedName;
            }
            // The lookup and the add happen under one lock, so two threads asking for the same new
            // combination at once do not both build a serializer.
            lock (serializers)
            {
                XmlSerializer serializer = (XmlSerializer)serializers[key];
                if (serializer == null)
                {
                    serializer = new XmlSerializer(type, extraTypes);
                    serializers[key] = serializer;
                }
                return serializer;
            }
        }

        #region Deserialize

        /// <summary>
        /// Deserializes XML
        /// </summary>
        public static object Deserialize(XmlElement elem, Type type, Type[] extraTypes)
        {
            XmlSerializer serializer = GetSerializer(type, extraTypes);
            XmlNodeReader reader = null;

            try
            {
                // XmlNodeReader reads the element in place, with no text round trip. The element's
                // name and namespace must match the root the serializer expects for type, or
                // Deserialize throws InvalidOperationException.
                reader = new XmlNodeReader(elem);
                return serializer.Deserialize(reader);
            }
            finally
            {
                reader.Close();
            }
        }

        #endregion


        #region Serialize

        /// <summary>
        /// Serializes XML
        /// </summary>
        public static XmlElement Serialize(object obj, Type type, Type[] extraTypes)
        {
            XmlSerializer serializer = GetSerializer(type, extraTypes);
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, obj);
            writer.Close();

            // The text is parsed into a fresh document, which owns the returned element, so a
            // caller placing it into another XmlDocument has to import it first.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(writer.ToString());
            return doc.DocumentElement;
        }

        #endregion


        #region TypeLists

        /// <summary>
        /// Gets list of device info types
        /// </summary>
        internal static Type[] DeviceInfoTypes
        {
            get
            {
                // A new array is built on each get, but its types and their order never change, so
                // every call gives the same cache key and reuses one serializer.
                Type[] list = new Type[12];
                list[0] = typeof(Obrefen.EIPSDK.DeviceInfoSchema.DeviceInformation);
                list[1] = typeof(Obrefen.EIPSDK.DeviceInfoSchema.colorSpaceType);
                list[2] = typeof(Obrefen.EIPSDK.DeviceInfoSchema.DeviceInformationDevice);
                list[3] = typeof(Obrefen.EIPSDK.DeviceInfoSchema.DeviceInformationDisplay);
                list[4] = typeof(Obrefen.EIPSDK.DeviceInfoSchema.DeviceInformationDisplayIconSize);
                list[5] = typeof(Obrefen.EIPSDK.DeviceInfoSchema.DeviceInformationDisplayTouchable);
                list[6] = typeof(Obrefen.EIPSDK.DeviceInfoSchema.DeviceInformationVersion);
                list[7] = typeof(Obrefen.EIPSDK.DeviceInfoSchema.DeviceInformationVersionRegistrationWS);
                list[8] = typeof(Obrefen.EIPSDK.DeviceInfoSchema.DeviceInformationVersionScanWS);
                list[9] = typeof(Obrefen.EIPSDK.DeviceInfoSchema.DeviceInformationVersionSessionWS);
                list[10] = typeof(Obrefen.EIPSDK.DeviceInfoSchema.graphicSizeType);
                list[11] = typeof(Obrefen.EIPSDK.DeviceInfoSchema.InterfaceVersionType);
                return list;
            }
        }

        #endregion
    }
}
