/*
 * Builds the request messages of an XML protocol as strings. Every static method writes one MOMEAI
 * document into a StringBuilder and returns its text, or an empty string if writing throws; each
 * root carries a message name, type="Request" and encryption="plain". The builders take all their
 * values as arguments, need no call order and read none of the instance fields. DeviceCapabilities
 * alone reads outside data: it fetches device information by IP through
 * ApplicationSettings.getDeviceInfo and keeps it in a dictionary shared through the ASP.NET cache,
 * keyed by IP, with a 12-hour sliding expiration.
 */
using System;
using System.Collections;
using System.Linq;
using PrintRelease;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using Obrefen.EIPSDK.DeviceInfoSchema;

/// <summary>
/// Class of useful functions for building the XML requests.
/// </summary>
public class XMLCreator
{
	private String macAddress;
	private String deviceId;
	
	public XMLCreator(String macAddress,String deviceId)
	{
		this.macAddress = macAddress;
		this.deviceId   = deviceId;
	}
	
	/// <summary>
	/// Builds the DeviceCapabilities request for one device, looked up by IP. The result is an
	/// empty string whenever the lookup succeeds but building the XML throws; when the device
	/// information is null it describes a simulator.
	/// </summary>
	public static String DeviceCapabilities(String ClientURL, String DeviceIP)
	{
		
		// Stays empty unless one of the two document builders below completes; the outer catch
		// also resets it to empty.
		String result = "";
		Obrefen.EIPSDK.DeviceInfoSchema.DeviceInformation deviceInfo = null;
		try{
		
			Dictionary<string, Obrefen.EIPSDK.DeviceInfoSchema.DeviceInformation> info = null;
			// Any failure in the cache path falls back to the uncached lookup in the catch. This
			// includes a missing cache entry, which makes the lock below throw, and a
			// non-dictionary value under the key, which makes the cast throw.
			try
			{
				// Cache.Add leaves an existing entry in place, so two requests racing here both
				// end up reading the same dictionary. The sliding expiration keeps the entry alive
				// while requests keep touching it.
				if (System.Web.HttpRuntime.Cache.Get("DeviceInformation") == null)
					System.Web.HttpRuntime.Cache.Add("DeviceInformation", new Dictionary<string, Obrefen.EIPSDK.DeviceInfoSchema.DeviceInformation>(), null, System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromHours(12), System.Web.Caching.CacheItemPriority.Normal, null);

				// The entry is read again by key rather than taken from Add. If it was removed in
				// between, info is null and the lock throws into the catch.
				info = (Dictionary<string, Obrefen.EIPSDK.DeviceInfoSchema.DeviceInformation>)System.Web.HttpRuntime.Cache["DeviceInformation"];

				// The dictionary is shared by all requests, so each one looks up and adds under its
				// lock.
				lock (info)
				{
					if (info.ContainsKey(DeviceIP))
						deviceInfo = info[DeviceIP];
					else
					{
						// Runs while the lock is held, so requests for any other device wait until
						// this call returns.
						deviceInfo = PrintRelease.ApplicationSettings.getDeviceInfo(DeviceIP);
						// A null result is not cached, so a device that failed to answer is asked
						// again on its next request.
						if (deviceInfo != null)
							info.Add(DeviceIP, deviceInfo);
						// Re-stores the same dictionary object under the key with a 12-hour
						// sliding expiration, replacing the entry. This runs on every miss, even
						// when nothing was added.
						System.Web.HttpRuntime.Cache.Insert("DeviceInformation", info, null, System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromHours(12));
					}
				}
			}
			catch (Exception)
			{
				// Also reached when getDeviceInfo itself threw inside the lock, so the device is
				// asked a second time. If this call throws as well, the outer catch returns an
				// empty string.
				deviceInfo = PrintRelease.ApplicationSettings.getDeviceInfo(DeviceIP);
			}

			// A null result, from the cache path or the fallback, selects the simulator document
			// below instead of an empty string.
			if (deviceInfo != null)
			{
			try{
			StringBuilder sXMLBuilder = new StringBuilder();
			
			XmlWriterSettings xwSettings = new XmlWriterSettings();
			xwSettings.Encoding = Encoding.UTF8;
		
			XmlWriter xw = XmlWriter.Create(sXMLBuilder, xwSettings);
			
			// WriteStartDocument puts the XML declaration at the start of the returned text.
			xw.WriteStartDocument();
			xw.WriteStartElement("MOMEAI");
			// Unlike the other requests, no deviceid goes on the root; the device is described
			// inside DEVICE instead.
			xw.WriteAttributeString("message","DeviceCapabilities");
			xw.WriteAttributeString("type","Request");
			xw.WriteAttributeString("encryption","plain");
		                                                      
			xw.WriteStartElement("DEVICE");
			// A null device here, or a null model or mac below, throws, and the inner catch leaves
			// the result empty.
			xw.WriteAttributeString("name", deviceInfo.device.name);
			// URL carries the caller's ClientURL unchanged, in this branch and in the simulator
			// branch.
			xw.WriteStartElement("URL");
			xw.WriteValue(ClientURL);
			xw.WriteEndElement();

			xw.WriteStartElement("MANUFACTURER");
			xw.WriteValue("Obrefen");
			xw.WriteEndElement();

			xw.WriteStartElement("MODEL");
			xw.WriteValue(deviceInfo.device.model);
			xw.WriteEndElement();
			
			xw.WriteStartElement("MODELID");
			// Takes the last four characters of the model, e.g. "ABC 7855" gives "7855". A model
			// shorter than four characters throws, and the result stays empty.
			xw.WriteValue(deviceInfo.device.model.Substring(deviceInfo.device.model.Length - 4));
			xw.WriteEndElement();
			
			xw.WriteStartElement("SERIALNUMBER");
			xw.WriteValue(deviceInfo.device.serial);
			xw.WriteEndElement();
			
			xw.WriteStartElement("MACADDRESS");
			// Removes colons and upper-cases the letters, e.g. "00:1a:2b:3c:4d:5e" becomes
			// "001A2B3C4D5E". Other separators, such as dashes, are kept.
			xw.WriteValue(deviceInfo.device.mac.Replace(":","").ToUpper());
			xw.WriteEndElement();											
			
			// Provider, applet name, applet version and default language are fixed literals,
			// identical in both branches.
			xw.WriteStartElement("APPLETPROVIDER");
			xw.WriteValue("BITS");
			xw.WriteEndElement();
										
			xw.WriteStartElement("APPLETNAME");
			xw.WriteValue("uFSecureRelease");
			xw.WriteEndElement();	
											
			xw.WriteStartElement("APPLETVERSION");
			xw.WriteValue("1.0.2");
			xw.WriteEndElement();															
			
			xw.WriteStartElement("DEFAULTLANGUAGE");
			xw.WriteValue("en");
			xw.WriteEndElement();		
	
			// Nine capabilities follow, each an IMPLEMENTS element whose category attribute groups
			// it. The simulator branch lists the same first eight and omits CopyAccounting.
			xw.WriteStartElement("CAPABILITIES");
		
			xw.WriteStartElement("IMPLEMENTS");
			xw.WriteAttributeString("category","General");
			xw.WriteValue("PrintJobRelease");
			xw.WriteEndElement();

			xw.WriteStartElement("IMPLEMENTS");
			xw.WriteAttributeString("category","General");
			xw.WriteValue("DeviceLock");
			xw.WriteEndElement();
			
			xw.WriteStartElement("IMPLEMENTS");
			xw.WriteAttributeString("category","Authentication");
			xw.WriteValue("CardReader");
			xw.WriteEndElement();
			
			xw.WriteStartElement("IMPLEMENTS");
			xw.WriteAttributeString("category","Authentication");
			xw.WriteValue("PIN");
			xw.WriteEndElement();
													
			xw.WriteStartElement("IMPLEMENTS");
			xw.WriteAttributeString("category","Authentication");
			xw.WriteValue("UserNamePassword");
			xw.WriteEndElement();	
																						
			xw.WriteStartElement("IMPLEMENTS");
			xw.WriteAttributeString("category","Authentication");
			xw.WriteValue("CostCenterSelection");
			xw.WriteEndElement();																										

			xw.WriteStartElement("IMPLEMENTS");
			xw.WriteAttributeString("category","Authentication");
			xw.WriteValue("CardTrainingUserNamePassword");
			xw.WriteEndElement();								
										
			xw.WriteStartElement("IMPLEMENTS");
			xw.WriteAttributeString("category","Authentication");
			xw.WriteValue("CardTrainingTIC");
			xw.WriteEndElement();																																
			
			// Only a device that returned information advertises copy accounting.
			xw.WriteStartElement("IMPLEMENTS");
			xw.WriteAttributeString("category","Accounting");
			xw.WriteValue("CopyAccounting");
			xw.WriteEndElement();
			
			// These three calls close CAPABILITIES, DEVICE and MOMEAI, in that order.
			xw.WriteEndElement();

			xw.WriteEndElement();
	
			xw.WriteEndElement();

			
			xw.WriteEndDocument();
	
			// Flush and Close push the buffered output into the StringBuilder before its text is
			// read.
			xw.Flush();
			xw.Close();
			
			result = sXMLBuilder.ToString();
			}catch(Exception e) {}	
		}else
		{StringBuilder sXMLBuilder = new StringBuilder();
			
			// The simulator document has the same layout as the one above. It is outside the inner
			// try, so a failure here goes to the outer catch.
			XmlWriterSettings xwSettings = new XmlWriterSettings();
			xwSettings.Encoding = Encoding.UTF8;
		
			XmlWriter xw = XmlWriter.Create(sXMLBuilder, xwSettings);
			
			xw.WriteStartDocument();
			xw.WriteStartElement("MOMEAI");
			xw.WriteAttributeString("message","DeviceCapabilities");
			xw.WriteAttributeString("type","Request");
			xw.WriteAttributeString("encryption","plain");
		                                                      
			xw.WriteStartElement("DEVICE");
			// Name, model, serial number and MAC are fixed literals, and MODELID is written empty,
			// since there is no device information to read.
			xw.WriteAttributeString("name", "Simulator");
			xw.WriteStartElement("URL");
			xw.WriteValue(ClientURL);
			xw.WriteEndElement();

			xw.WriteStartElement("MANUFACTURER");
			xw.WriteValue("Obrefen");
			xw.WriteEndElement();

			xw.WriteStartElement("MODEL");
			xw.WriteValue("Simulator");
			xw.WriteEndElement();
			
			xw.WriteStartElement("MODELID");
			xw.WriteValue("");
			xw.WriteEndElement();
			
			xw.WriteStartElement("SERIALNUMBER");
			xw.WriteValue("12345");
			xw.WriteEndElement();
			
			xw.WriteStartElement("MACADDRESS");
			xw.WriteValue("000000000000");
			xw.WriteEndElement();											
			
			xw.WriteStartElement("APPLETPROVIDER");
			xw.WriteValue("BITS");
			xw.WriteEndElement();
										
			xw.WriteStartElement("APPLETNAME");
			xw.WriteValue("uFSecureRelease");
			xw.WriteEndElement();	
											
			xw.WriteStartElement("APPLETVERSION");
			xw.WriteValue("1.0.2");
			xw.WriteEndElement();															
			
			xw.WriteStartElement("DEFAULTLANGUAGE");
			xw.WriteValue("en");
			xw.WriteEndElement();		
	
			xw.WriteStartElement("CAPABILITIES");
		
			xw.WriteStartElement("IMPLEMENTS");
			xw.WriteAttributeString("category","General");
			xw.WriteValue("PrintJobRelease");
			xw.WriteEndElement();

			xw.WriteStartElement("IMPLEMENTS");
			xw.WriteAttributeString("category","General");
			xw.WriteValue("DeviceLock");
			xw.WriteEndElement();
			
			xw.WriteStartElement("IMPLEMENTS");
			xw.WriteAttributeString("category","Authentication");
			xw.WriteValue("CardReader");
			xw.WriteEndElement();
			
			xw.WriteStartElement("IMPLEMENTS");
			xw.WriteAttributeString("category","Authentication");
			xw.WriteValue("PIN");
			xw.WriteEndElement();
													
			xw.WriteStartElement("IMPLEMENTS");
			xw.WriteAttributeString("category","Authentication");
			xw.WriteValue("UserNamePassword");
			xw.WriteEndElement();	
																						
			xw.WriteStartElement("IMPLEMENTS");
			xw.WriteAttributeString("category","Authentication");
			xw.WriteValue("CostCenterSelection");
			xw.WriteEndElement();																										

			xw.WriteStartElement("IMPLEMENTS");
			xw.WriteAttributeString("category","Authentication");
			xw.WriteValue("CardTrainingUserNamePassword");
			xw.WriteEndElement();								
										
			xw.WriteStartElement("IMPLEMENTS");
			xw.WriteAttributeString("category","Authentication");
			xw.WriteValue("CardTrainingTIC");
			xw.WriteEndElement();																																
			
			// Closes CAPABILITIES, DEVICE and MOMEAI, in that order.
			xw.WriteEndElement();

			xw.WriteEndElement();
	
			xw.WriteEndElement();

			
			xw.WriteEndDocument();
	
			xw.Flush();
			xw.Close();
			
			result = sXMLBuilder.ToString();
		}
		
		// Clears only the local reference; the cached dictionary still holds the device's entry.
		deviceInfo = null;
		
		}catch(Exception e)
		{
			deviceInfo = null;		
			result = "";
		}
		
		return result;
	} 
	
	
	/// <summary>
	/// Builds an IdentifyUser request: the device ID and MAC go on the root, and one IDENTIFICATION
	/// element holds children that depend on type.
	/// </summary>
	public static String IdentifyUser(String deviceID, String macAddress, String type, String data, String userName, String password)
	{
		
		String result = "";
		try{
			StringBuilder sXMLBuilder = new StringBuilder();
			
			XmlWriterSettings xwSettings = new XmlWriterSettings();
			xwSettings.Encoding = Encoding.UTF8;
		
			XmlWriter xw = XmlWriter.Create(sXMLBuilder, xwSettings);
			
			xw.WriteStartDocument();
			xw.WriteStartElement("MOMEAI");
			xw.WriteAttributeString("message","IdentifyUser");
			xw.WriteAttributeString("deviceid", deviceID);
			xw.WriteAttributeString("macAddress", macAddress);
			xw.WriteAttributeString("type","Request");
			xw.WriteAttributeString("encryption","plain");
		                                                         
			xw.WriteStartElement("IDENTIFICATION");
			// The type attribute is written exactly as given, e.g. "pin" stays lower case even
			// though it matches PIN below.
			xw.WriteAttributeString("type", type);
			
			// Matched ignoring case. PIN and CARDNUMBER send data as DATA, USERNAMEPASSWORD sends
			// USERNAME and PASSWORD, and any other value leaves IDENTIFICATION with only its type
			// attribute. A null type throws here, giving an empty result.
			if(type.Equals("PIN", StringComparison.InvariantCultureIgnoreCase)
				|| type.Equals("CARDNUMBER", StringComparison.InvariantCultureIgnoreCase)){
				
				xw.WriteStartElement("DATA");
				xw.WriteValue(data);
				xw.WriteEndElement();
			}else if(type.Equals("USERNAMEPASSWORD", StringComparison.InvariantCultureIgnoreCase)){
				
				xw.WriteStartElement("USERNAME");
				xw.WriteValue(userName);
				xw.WriteEndElement();
				
				xw.WriteStartElement("PASSWORD");
				xw.WriteValue(password);
				xw.WriteEndElement();
			}
			// Closes IDENTIFICATION; the next call closes the MOMEAI root.
			xw.WriteEndElement();
			
			xw.WriteEndElement();
			
			xw.WriteEndDocument();
	
			xw.Flush();
			xw.Close();
			
			result = sXMLBuilder.ToString();
		}catch(Exception e)
		{
			result = "";
		}
	
		return result;
	}

	/// <summary>
	/// Builds a BrowseCostCenter request for one user: an optional parent cost center, a query on
	/// the Name field, and paging.
	/// </summary>
	public static String BrowseCostCenter(String deviceID, String userID, bool isParent, String parentID, String searchText, int pageSize, int beginPage)
	{
		
		String result = "";

		try{
			StringBuilder sXMLBuilder = new StringBuilder();
			
			XmlWriterSettings xwSettings = new XmlWriterSettings();
			xwSettings.Encoding = Encoding.UTF8;
		
			XmlWriter xw = XmlWriter.Create(sXMLBuilder, xwSettings);
			
			xw.WriteStartDocument();
			xw.WriteStartElement("MOMEAI");
			xw.WriteAttributeString("message","BrowseCostCenter");
			xw.WriteAttributeString("deviceid", deviceID);
			xw.WriteAttributeString("type","Request");
			xw.WriteAttributeString("encryption","plain");
		                                                         
			// The user is identified by an id attribute on an empty USER element, as in the other
			// user-based requests.
			xw.WriteStartElement("USER");
			xw.WriteAttributeString("id",userID);
			xw.WriteEndElement();
			
			//cost center id
			if(isParent == true)
			{
				// PARENT is written only when isParent is true; otherwise parentID is not read.
				xw.WriteStartElement("PARENT");
				xw.WriteAttributeString("id", parentID);
				xw.WriteEndElement();
			}
			
			// The search text always goes into QUERY against the Name field, even when it is
			// empty.
			xw.WriteStartElement("QUERY");
			xw.WriteAttributeString("field", "Name");
			xw.WriteValue(searchText);
			xw.WriteEndElement();

			// pageSize is written twice, as BEGINPAGE's attribute and as MAXELEMENTS. E.g.
			// pageSize 10 and beginPage 2 give <BEGINPAGE pageSize="10">2</BEGINPAGE> and
			// <MAXELEMENTS>10</MAXELEMENTS>.
			xw.WriteStartElement("BEGINPAGE");
			xw.WriteAttributeString("pageSize", pageSize.ToString());
			xw.WriteValue(beginPage.ToString());
			xw.WriteEndElement();
			
			xw.WriteStartElement("MAXELEMENTS");
			xw.WriteValue(pageSize.ToString());
			xw.WriteEndElement();
			
			// Closes MOMEAI; USER, PARENT, QUERY, BEGINPAGE and MAXELEMENTS are all its direct
			// children.
			xw.WriteEndElement();
			
			xw.WriteEndDocument();
	
			xw.Flush();
			xw.Close();
			
			result = sXMLBuilder.ToString();
		}catch(Exception e)
		{
			result = "";
		}
	
		return result;
	}
	
	/// <summary>
	/// Builds an AttemptLoginWith request that names the user and a path of cost center IDs.
	/// </summary>
	public static String AttemptLoginWith(String deviceID, String userID, ArrayList costCentres)
	{
		String result = "";
		try{
			StringBuilder sXMLBuilder = new StringBuilder();
			
			XmlWriterSettings xwSettings = new XmlWriterSettings();
			xwSettings.Encoding = Encoding.UTF8;
		
			XmlWriter xw = XmlWriter.Create(sXMLBuilder, xwSettings);
			
			xw.WriteStartDocument();
			xw.WriteStartElement("MOMEAI");
			xw.WriteAttributeString("message","AttemptLoginWith");
			xw.WriteAttributeString("deviceid", deviceID);
			xw.WriteAttributeString("type","Request");
			xw.WriteAttributeString("encryption","plain");
		                                                         
			xw.WriteStartElement("USER");
			xw.WriteAttributeString("id",userID);
			xw.WriteEndElement();
			
			xw.WriteStartElement("COSTCENTERPATH");
			// numElements is taken from the list's count, so it matches the COSTCENTER children
			// written below. An empty list gives numElements="0" and no children; a null list
			// throws, giving an empty result.
			xw.WriteAttributeString("numElements", costCentres.Count.ToString());
			
			// Entries keep the list's order and are written through ToString, so any element type
			// works. A null entry throws, giving an empty result.
			for(int i=0; i < costCentres.Count; i++){
				xw.WriteStartElement("COSTCENTER");
				xw.WriteAttributeString("id", costCentres[i].ToString());
				xw.WriteEndElement();
			}
			
			xw.WriteEndElement();
			
			xw.WriteEndElement();	
			
			xw.WriteEndDocument();
	
			xw.Flush();
			xw.Close();
			
			result = sXMLBuilder.ToString();
		}catch(Exception e)
		{
			result = "";
		}
	
		return result;	
	}
	
	/// <summary>
	/// Builds a GetJobList request for one user, with paging.
	/// </summary>
	public static String GetJobList(String deviceID, String userID, int beginPage, int pageSize, int maxElements)
	{
		String result = "";
		try{
			StringBuilder sXMLBuilder = new StringBuilder();
			
			XmlWriterSettings xwSettings = new XmlWriterSettings();
			xwSettings.Encoding = Encoding.UTF8;
		
			XmlWriter xw = XmlWriter.Create(sXMLBuilder, xwSettings);
			
			xw.WriteStartDocument();
			xw.WriteStartElement("MOMEAI");
			xw.WriteAttributeString("message","GetJobList");
			xw.WriteAttributeString("deviceid", deviceID);
			xw.WriteAttributeString("type","Request");
			xw.WriteAttributeString("encryption","plain");
		                                                         
			xw.WriteStartElement("USER");
			xw.WriteAttributeString("id",userID);
			xw.WriteEndElement();
			
			xw.WriteStartElement("BEGINPAGE");
			xw.WriteAttributeString("pageSize", pageSize.ToString());
			xw.WriteValue(beginPage.ToString());
			xw.WriteEndElement();
			
			// Unlike BrowseCostCenter, the element limit comes from its own maxElements argument
			// rather than from pageSize.
			xw.WriteStartElement("MAXELEMENTS");
			xw.WriteValue(maxElements.ToString());
			xw.WriteEndElement();

			xw.WriteEndElement();		
			
			xw.WriteEndDocument();
	
			xw.Flush();
			xw.Close();
			
			result = sXMLBuilder.ToString();
		}catch(Exception e)
		{
			result = "";
		}
	
		return result;	
	}
		
	/// <summary>
	/// Builds a GetLanguageStrings request for one language and a set of string ID ranges.
	/// </summary>
	public static String GetLanguageStrings(String deviceID, String language, List<int> from, List<int> to)
	{
		String result = "";
		try{
			StringBuilder sXMLBuilder = new StringBuilder();
			
			XmlWriterSettings xwSettings = new XmlWriterSettings();
			xwSettings.Encoding = Encoding.UTF8;
		
			XmlWriter xw = XmlWriter.Create(sXMLBuilder, xwSettings);
			
			xw.WriteStartDocument();
			xw.WriteStartElement("MOMEAI");
			xw.WriteAttributeString("message","GetLanguageStrings");
			xw.WriteAttributeString("deviceid", deviceID);
			xw.WriteAttributeString("type","Request");
			xw.WriteAttributeString("encryption","plain");
		                                                         
			xw.WriteStartElement("LANGUAGE");
			xw.WriteValue(language);
			xw.WriteEndElement();
			
			// from and to are read as parallel lists by index, and the loop runs over from.Count.
			// A shorter to throws, giving an empty result, and extra entries in to are ignored.
			// E.g. from {1, 100} and to {50, 150} give ranges 1 to 50 and 100 to 150.
			for(int i=0; i < from.Count; i++){
				xw.WriteStartElement("STRINGRANGE");
				xw.WriteAttributeString("from", from[i].ToString());
				xw.WriteAttributeString("to", to[i].ToString());
				xw.WriteEndElement();
			}
			
			xw.WriteEndElement();	
			
			xw.WriteEndDocument();
	
			xw.Flush();
			xw.Close();
			
			result = sXMLBuilder.ToString();
		}catch(Exception e)
		{
			result = "";
		}
	
		return result;	
	}
	
	/// <summary>
	/// Builds the plain Logout request, carrying only the user and no session results.
	/// </summary>
	public static String Logout(String deviceID, String userID)
	{
		String result = "";
		try{
			StringBuilder sXMLBuilder = new StringBuilder();
			
			// Default XmlWriterSettings are used here; their Encoding is already UTF-8, the value
			// the other builders set.
			XmlWriter xw = XmlWriter.Create(sXMLBuilder);
			
			xw.WriteStartDocument();
			xw.WriteStartElement("MOMEAI");
			xw.WriteAttributeString("message","Logout");
			xw.WriteAttributeString("type","Request");
			xw.WriteAttributeString("deviceid", deviceID);
			xw.WriteAttributeString("encryption","plain");
		                                                         
			xw.WriteStartElement("USER");
			xw.WriteAttributeString("id",userID);
			xw.WriteEndElement();
			
			xw.WriteEndElement();
			
			xw.WriteEndDocument();
	
			xw.Flush();
			xw.Close();
			
			result = sXMLBuilder.ToString();
		}catch(Exception e)
		{
			result = "";
		}
	
		return result;
	}
	
	/// <summary>
	/// Builds a Logout request that also reports copy counters in SESSIONRESULTS; the root's
	/// message is Logout, as in the plain version.
	/// </summary>
	public static String LogoutWithCounters(String deviceID, String userID, Counters counters, List<String> capabilities)
	{
		String result = "";
		try{
			StringBuilder sXMLBuilder = new StringBuilder();
			
			XmlWriterSettings xwSettings = new XmlWriterSettings();
			xwSettings.Encoding = Encoding.UTF8;
		
			XmlWriter xw = XmlWriter.Create(sXMLBuilder, xwSettings);
			
			xw.WriteStartDocument();
			xw.WriteStartElement("MOMEAI");
			xw.WriteAttributeString("message","Logout");
			xw.WriteAttributeString("deviceid", deviceID);
			xw.WriteAttributeString("type","Request");
			xw.WriteAttributeString("encryption","plain");
		                                                         
			xw.WriteStartElement("USER");
			xw.WriteAttributeString("id",userID);
			xw.WriteEndElement();	
			

			xw.WriteStartElement("SESSIONRESULTS");
				// List.Contains matches case-sensitively, so only the exact string CopyAccounting
				// adds the counters. Otherwise SESSIONRESULTS is written empty.
				if(capabilities.Contains("CopyAccounting")){
					// Four counters are written in a fixed order: A4 color, A4 bw, A3 color, A3
					// bw. Each takes its value from the matching Counters getter.
					xw.WriteStartElement("COUNTER");
						xw.WriteAttributeString("type", "Copy");
						xw.WriteAttributeString("format", "A4");
						xw.WriteAttributeString("color", "color");
						xw.WriteValue(counters.getCopyColorSingle());
					xw.WriteEndElement();
					
					xw.WriteStartElement("COUNTER");
						xw.WriteAttributeString("type", "Copy");
						xw.WriteAttributeString("format", "A4");
						xw.WriteAttributeString("color", "bw");
						xw.WriteValue(counters.getCopyBWSingle());
					xw.WriteEndElement();
					
					xw.WriteStartElement("COUNTER");
						xw.WriteAttributeString("type", "Copy");
						xw.WriteAttributeString("format", "A3");
						xw.WriteAttributeString("color", "color");
						xw.WriteValue(counters.getCopyColorLarge());
					xw.WriteEndElement();
					
					xw.WriteStartElement("COUNTER");
						xw.WriteAttributeString("type", "Copy");
						xw.WriteAttributeString("format", "A3");
						xw.WriteAttributeString("color", "bw");
						xw.WriteValue(counters.getCopyBWLarge());
					xw.WriteEndElement();
				}	
			xw.WriteEndElement();	
			
			// WriteEndDocument closes the MOMEAI root, which is still open here, and the Flush
			// below makes the full text visible in the StringBuilder.
			xw.WriteEndDocument();
	
			xw.Flush();
			
			result = sXMLBuilder.ToString();
		}catch(Exception e)
		{
			result = "";
		}
	
		return result;	
	}
	
	/// <summary>
	/// Builds a ReleaseJobList request that applies one action either to every job or to the listed
	/// job IDs.
	/// </summary>
	public static String ReleaseJobList(String deviceID, String action, ArrayList jobs, bool releaseAll)
	{
		String result = "";
		try{
			StringBuilder sXMLBuilder = new StringBuilder();
			
			XmlWriterSettings xwSettings = new XmlWriterSettings();
			xwSettings.Encoding = Encoding.UTF8;
		
			XmlWriter xw = XmlWriter.Create(sXMLBuilder, xwSettings);
			
			xw.WriteStartDocument();
			xw.WriteStartElement("MOMEAI");
			xw.WriteAttributeString("message","ReleaseJobList");
			xw.WriteAttributeString("deviceid", deviceID);
			xw.WriteAttributeString("type","Request");
			xw.WriteAttributeString("encryption","plain");
		                                                         
			xw.WriteStartElement("PRINTJOBS");
			
			// With releaseAll, numElements is "*" and the action goes on PRINTJOBS itself, with no
			// PRINTJOB children, so jobs is not read.
			if(releaseAll == true){			
				xw.WriteAttributeString("numElements","*");

				xw.WriteAttributeString("action", action);
				
				xw.WriteEndElement();
			}else{
				// Otherwise each job gets its own PRINTJOB element with the same action. E.g. jobs
				// {"17", "18"} give numElements="2" and two PRINTJOB elements with ids 17 and 18.
				xw.WriteAttributeString("numElements", jobs.Count.ToString());

				for(int i=0; i<jobs.Count; i++){
					xw.WriteStartElement("PRINTJOB");
					xw.WriteAttributeString("id",jobs[i].ToString());
					xw.WriteAttributeString("action", action);
					xw.WriteEndElement();
				}
				
				xw.WriteEndElement();
			}
			
			// Closes MOMEAI; both branches have already closed PRINTJOBS.
			xw.WriteEndElement();
			
			xw.WriteEndDocument();
	
			xw.Flush();
			xw.Close();
			
			result = sXMLBuilder.ToString();
		}catch(Exception e)
		{
			result = "";
		}
	
		return result;	
	}

	/// <summary>
	/// Builds a LicenseStatus request holding one RESULT element whose type attribute carries the
	/// argument, while the root's own type stays Request.
	/// </summary>
	public static String LicenseStatus(String deviceID, String type)
	{
		String result = "";
		try{
			StringBuilder sXMLBuilder = new StringBuilder();
			
			XmlWriterSettings xwSettings = new XmlWriterSettings();
			xwSettings.Encoding = Encoding.UTF8;
		
			XmlWriter xw = XmlWriter.Create(sXMLBuilder, xwSettings);
			
			xw.WriteStartDocument();
			xw.WriteStartElement("MOMEAI");
			xw.WriteAttributeString("message","LicenseStatus");
			xw.WriteAttributeString("deviceid", deviceID);
			xw.WriteAttributeString("type","Request");
			xw.WriteAttributeString("encryption","plain");
		                                                         
			xw.WriteStartElement("RESULT");
						xw.WriteAttributeString("type",type);
			// Closes RESULT; the next call closes the MOMEAI root.
			xw.WriteEndElement();
			xw.WriteEndElement();

			
			xw.WriteEndDocument();
	
			xw.Flush();
			xw.Close();
			
			result = sXMLBuilder.ToString();
		}catch(Exception e)
		{
			result = "";
		}
	
		return result;	
	}
	
	/// <summary>
	/// Builds an AutoLearnCardWithCredentials request with the same layout as IdentifyUser but a
	/// different set of accepted types.
	/// </summary>
	public static String AutoLearnCard(String deviceID, String macAddress, String type, String data, String userName, String password)
	{
		
		String result = "";
		try{
			StringBuilder sXMLBuilder = new StringBuilder();
			
			XmlWriterSettings xwSettings = new XmlWriterSettings();
			xwSettings.Encoding = Encoding.UTF8;
		
			XmlWriter xw = XmlWriter.Create(sXMLBuilder, xwSettings);
			
			xw.WriteStartDocument();
			xw.WriteStartElement("MOMEAI");
			xw.WriteAttributeString("message","AutoLearnCardWithCredentials");
			xw.WriteAttributeString("deviceid", deviceID);
			xw.WriteAttributeString("macAddress", macAddress);
			xw.WriteAttributeString("type","Request");
			xw.WriteAttributeString("encryption","plain");
		                                                         
			xw.WriteStartElement("IDENTIFICATION");
			xw.WriteAttributeString("type", type);
			
			// Matched ignoring case. UserNamePassword sends USERNAME and PASSWORD, and PIN sends
			// DATA. CARDNUMBER and any other type leave IDENTIFICATION with only its type
			// attribute.
			if(type.Equals("UserNamePassword", StringComparison.InvariantCultureIgnoreCase)){
				
				xw.WriteStartElement("USERNAME");
				xw.WriteValue(userName);
				xw.WriteEndElement();
				
				xw.WriteStartElement("PASSWORD");
				xw.WriteValue(password);
				xw.WriteEndElement();
			}else if(type.Equals("PIN", StringComparison.InvariantCultureIgnoreCase)){
				
				xw.WriteStartElement("DATA");
				xw.WriteValue(data);
				xw.WriteEndElement();
			}
			
			xw.WriteEndElement();
			
			xw.WriteEndElement();
			
			xw.WriteEndDocument();
	
			xw.Flush();
			xw.Close();
			
			result = sXMLBuilder.ToString();
		}catch(Exception e)
		{
			result = "";
		}
	
		return result;
	}
}
