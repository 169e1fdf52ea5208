/*
 * Configures a connection manager for a multifunction printer (MFP) and builds an XML listing of a
 * documents directory. CreateSetupManager sets library logging, picks the setup function version
 * from the highest one the MFP reports, and passes it with the MFP's port, SSL flag and
 * credentials into the communication settings. GetAppNumber and AppIsRegistered both fetch the
 * device's application list and scan it by exact name. generateTreeViewXml writes the root folder
 * tag and one tag per immediate subdirectory, each built by getFolderTag.
 */
using System;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary;
using System.IO;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.ApplicationInfoNS;
using System.Globalization;
using System.Security;

namespace PrintRelease_DradeVio
{
    public class Common
    {
        public static MainControlManagerFacade CreateSetupManager(MFPConfig MFP, bool Logging)
        {
            MainControlManagerFacade MCM = new MainControlManagerFacade(MFP.Address);

            // The log directory is the application's base directory in both branches; only the
            // level differs.
            if (Logging)
            {
                MCM.InitCommonLibrarySetting(LogLevel.Detail, AppDomain.CurrentDomain.BaseDirectory);
            }
            else
            {
                MCM.InitCommonLibrarySetting(LogLevel.Off, AppDomain.CurrentDomain.BaseDirectory);
            }

            SetupFunctionVersionType version;
            //set the MFP to the latest setup function supported
            try
            {
                // The invariant culture keeps the decimal separator a dot before it is replaced,
                // so a highest version of 2.1 becomes "v2_1", which must match an enum member
                // name.
                string VersionNumb = "v" + MFP.FunctionVersion.Setup.Highest.ToString(CultureInfo.InvariantCulture).Replace(".", "_");
                // Enum.Parse throws when no member has that name, so a version the library does
                // not know lands in the catch below.
                version = StringToEnum<SetupFunctionVersionType>(VersionNumb);
            }
            catch
            {
                // Any failure while reading or parsing the version, including a missing
                // FunctionVersion, falls back to the oldest setup function.
                version = SetupFunctionVersionType.v1_0;
            }

            // The resolved version goes first; port, SSL flag and both credential pairs come
            // straight from the MFP config.
            MCM.InitDeviceCommunicationSetting(
                version,
                MFP.Port,
                20000,
                MFP.SSL,
                MFP.OpenAPIUserName,
                MFP.OpenAPIPassword,
                "Admin",
                MFP.Password
            );

            return MCM;
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here and throws ArgumentException for an unknown name.
        /// </summary>
        private static T StringToEnum<T>(string EnumName)
        {
            return (T)Enum.Parse(typeof(T), EnumName);
        }

        /// <summary>
        /// Returns true on the first case-sensitive name match, and false when the list request
        /// fails or no application matches.
        /// </summary>
        private bool AppIsRegistered(MainControlManagerFacade MCM, string AppName)
        {
            // Find the required app
            ApplicationInfoCollection Apps = new ApplicationInfoCollection();
            ConnectionResult Result = MCM.GetApplicationList(out Apps);

            if (Result == ConnectionResult.ResultOK)
            {
                foreach (ApplicationInfo App in Apps)
                {
                    if (App.Name == AppName)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Gives the number of the first application whose name matches exactly; 0 is returned both
        /// when the list request fails and when the name is absent.
        /// </summary>
        public static int GetAppNumber(MainControlManagerFacade MCM, string AppName)
        {
            // Find the App No for the required app
            ApplicationInfoCollection Apps = new ApplicationInfoCollection();
            ConnectionResult Result = MCM.GetApplicationList(out Apps);

            if (Result == ConnectionResult.ResultOK)
            {
                foreach (ApplicationInfo App in Apps)
                {
                    if (App.Name == AppName)
                    {
                        return App.No;
                    }
                }
            }

            return 0;
        }

        // generate the xml from the documents directory which will be sent to the client site.
        //it should be in the format:
        /*
         * <server>
         *  <folder title="dir1">
         *      <document title="doc1" />
         *      <folder title="subDir">
         *          <document title="doc2" />
         *      </folder>
         *  </folder>
         * </server>
         */
        public static String generateTreeViewXml(String i_docPath)
        {

            // Only the root's files and the files of its immediate subdirectories are listed;
            // deeper directories do not appear.
            String returnXml = "<server>";
            String docRoot = i_docPath; //files are added to the root 
            DirectoryInfo root = new DirectoryInfo(docRoot);
            // The root tag is left open so the subdirectory folder tags nest inside it; it is
            // closed after the loop.
            returnXml += getFolderTag(root, true);

            foreach (DirectoryInfo subDir in root.GetDirectories())
            {
                //add the folder tag
                returnXml += getFolderTag(subDir, false);

            }

            returnXml += "</folder>";

            returnXml += "</server>";
            return returnXml;
        }


        private static String getFolderTag(DirectoryInfo i_di, bool rootDir)
        {

            // SecurityElement.Escape replaces &, <, >, " and ' so directory and file names stay
            // valid inside the quoted title attributes.
            String returnValue = "<folder title=\"" + SecurityElement.Escape(i_di.Name) + "\">";
            foreach (FileInfo fi in i_di.GetFiles())
            {

                returnValue += "<document title=\"" + SecurityElement.Escape(fi.Name) + "\" />";

            }

            // Only non-root folders close themselves, because generateTreeViewXml closes the root
            // after adding its children.
            if (!rootDir)
            {
                returnValue += "</folder>";
            }

            return returnValue;


        }



    }
}
