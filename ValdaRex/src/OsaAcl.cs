/*
 * Wraps an ACL document from the MFP web service types and reads or changes its allow flags and
 * boolean values by sysname. The document is a tree: features hold subfeatures, which hold
 * details, and features also hold setting properties, which hold settings. Each lookup scans its
 * array in order and takes the first exact, case-sensitive sysname match. A scan stops at the
 * first null entry, and a lookup that finds nothing throws an Exception naming what was missing.
 * Typical use is aclFromString, then the constructor, then setToDefaults or single setters, then
 * ToString to get the XML back.
 */
namespace ValdaRex
{
    public class OsaAcl
    {
        /// <summary>
        /// Sysname values for features, setting properties and settings. The lookups compare them
        /// with == on strings, which is exact and case-sensitive, so "print" would not find PRINT.
        /// </summary>
        public const string _FEATURE_NAME_COMMON = "COMMON";
        public const string _FEATURE_NAME_PRINT = "PRINT";
        public const string _FEATURE_NAME_COPY = "COPY";
        public const string _FEATURE_NAME_IMAGE_SEND = "IMAGE-SEND";
        public const string _FEATURE_NAME_SCAN_TO_HDD = "SCAN-TO-HDD";
        public const string _FEATURE_NAME_DOC_FILING_PRINT = "DOC-FILING-PRINT";
        public const string _FEATURE_PROP_NAME_COLOR_MODE = "color-mode";
        public const string _FEATURE_PROP_NAME_STORE_MODE = "store-mode";
        public const string _FEATURE_PROP_SETTING_NAME_MONO = "MONOCHROME";
        public const string _FEATURE_PROP_SETTING_NAME_FC = "FULL-COLOR";
        public const string _FEATURE_PROP_SETTING_NAME_SC = "SINGLE-COLOR";
        public const string _FEATURE_PROP_SETTING_NAME_DC = "DUAL-COLOR";
        public const string _FEATURE_PROP_SETTING_NAME_TC = "TRIPLE-COLOR";

        /// <summary>
        /// The wrapped document. Every accessor and setter reads or changes it directly.
        /// </summary>
        private ValdaRex.MFPWebService.ACL_DOC_TYPE _xmldocacl;

        public OsaAcl(ValdaRex.MFPWebService.ACL_DOC_TYPE xmldocacl)
        {
            _xmldocacl = xmldocacl;
        }

        /// <summary>
        /// Parses ACL XML text into the web-service type. The text is read as text, so an encoding
        /// named in its declaration does not matter; malformed XML makes the serializer throw, and
        /// nothing is caught here.
        /// </summary>
        public static ValdaRex.MFPWebService.ACL_DOC_TYPE aclFromString(string data)
        {
            ValdaRex.MFPWebService.ACL_DOC_TYPE acl = null;

            System.Xml.Serialization.XmlSerializer ser
                = new System.Xml.Serialization.XmlSerializer(typeof(ValdaRex.MFPWebService.ACL_DOC_TYPE));
            System.IO.StringReader sr = new System.IO.StringReader(data);
            acl = (ValdaRex.MFPWebService.ACL_DOC_TYPE)ser.Deserialize(sr);
            return acl;
        }

        public ValdaRex.MFPWebService.ACL_DOC_TYPE xmldocacl
        {
            get { return _xmldocacl; }
        }

        /// <summary>
        /// Reads and writes userinfo.accountid, so userinfo must be non-null or a
        /// NullReferenceException follows.
        /// </summary>
        public string accountid
        {
            get
            {
                return _xmldocacl.userinfo.accountid;
            }

            set
            {
                _xmldocacl.userinfo.accountid = value;
            }
        }

        /// <summary>
        /// Null when the document has no feature array, which setToDefaults treats as nothing to
        /// do.
        /// </summary>
        public ValdaRex.MFPWebService.ACL_MAIN_FEATURE_TYPE[] mfpfeatures
        {
            get
            {
                if (_xmldocacl.mfpfeature == null)
                {
                    return null;
                }

                return _xmldocacl.mfpfeature;
            }
        }

        /// <summary>
        /// Leaves the document null. accountid, mfpfeatures, setToDefaults and all lookups need a
        /// document passed to the other constructor.
        /// </summary>
        public OsaAcl()
        {

        }

        /// <summary>
        /// Allows every feature, every setting of every setting property and every subfeature.
        /// Every subfeature detail is set to true except the administration details listed below
        /// under SETTINGS, which are set false. Throws as soon as any lookup by sysname fails.
        /// </summary>
        public void setToDefaults()
        {

            ValdaRex.MFPWebService.ACL_MAIN_FEATURE_TYPE[] features = this.mfpfeatures;
            if (features == null)
            {
                return;
            }

            System.Collections.ArrayList properties;
            foreach (ValdaRex.MFPWebService.ACL_MAIN_FEATURE_TYPE feature in features)
            {
                
                // permit the feature
                this.setFeatureAllow(feature.sysname, true);

                // for each print setting property (like color-mode)

                properties = this.getSettingProperties(feature);
                // Example: a color-mode property holding MONOCHROME and FULL-COLOR settings ends
                // with both set true.
                foreach (ValdaRex.MFPWebService.ACL_PROPERTY_TYPE prop in properties)
                {
                    // for each property setting (like MONOCHROME, FULL-COLOR) setting value

                    System.Collections.ArrayList settings;
                    // getSettings returns an empty list rather than null, so a property without
                    // settings simply adds nothing.
                    settings = getSettings(prop);
                    if (settings != null)
                    {
                        foreach (ValdaRex.MFPWebService.ACL_SETTING_TYPE setting in settings)
                        {
                            bool settingvalue = true;
                            this.setFeatureSetting(feature.sysname, prop.sysname, setting.sysname, settingvalue);
                        }
                    }
                }

                System.Collections.ArrayList subfeatures;
                // Subfeatures come back in array order, cut off at the first null entry, so
                // subfeatures after a null slot keep their current values.
                subfeatures = this.getSubFeatures(feature);
                {

                    foreach (ValdaRex.MFPWebService.ACL_SUB_FEATURE_TYPE subfeature in subfeatures)
                    {
                        this.setSubFeatureAllow(feature.sysname, subfeature.sysname, true);

                        System.Collections.ArrayList details;
                        details = getSubFeatureDetails(subfeature);
                        // Every detail starts as allowed and is denied only by one of the two
                        // lists below.
                        foreach (ValdaRex.MFPWebService.ACL_DETAIL_TYPE detail in details)
                        {
                            // default the detail to true value
                            bool value = true;
                        
                            // these settings details stay denied
                            if (feature.sysname == "SETTINGS" &
                                subfeature.sysname == "SYSTEM-SETTINGS" &
                                (detail.sysname == "USER-CONTROL" ||
                                 detail.sysname == "ENERGY-SAVE"||		 
                                 detail.sysname == "OPERATION-SETTINGS"||
                                 detail.sysname == "DEVICE-SETTINGS"||   
                                 detail.sysname == "COPY-SETTINGS" ||     
                                 detail.sysname == "NETWORK-SETTINGS" ||       
                                 detail.sysname == "PRINTER-SETTINGS" ||       
                                 detail.sysname == "IMAGESEND-OPERATION-SETTINGS" ||    
                                 detail.sysname == "IMAGESEND-SCANNER-SETTINGS" ||      
                                 detail.sysname == "IMAGESEND-IFAX-SETTINGS" ||         
                                 detail.sysname == "IMAGESEND-FAX-SETTINGS" ||          
                                 detail.sysname == "IMAGESEND-FAX2-SETTINGS" ||         
                                 detail.sysname == "DOC-FILING-SETTINGS" ||    
                                 detail.sysname == "LIST-PRINT-ADMIN" ||       
                                 detail.sysname == "SECURITY-SETTINGS" ||      
                                 detail.sysname == "PRODUCT-KEY" ||            
                                 detail.sysname == "ESCP-SETTINGS" ||     
                                 detail.sysname == "ENABLE-DISABLE-SETTINGS"||       
                                 detail.sysname == "FIELD-SUPPORT-SYSTEM" ||
                                 detail.sysname == "CHANGE-ADMIN-PASSWORD" ||
                                 detail.sysname == "RETENTION-CALLING"))
                            {
                                value = false;
                            }
                            else if (feature.sysname == "SETTINGS" &
                                subfeature.sysname == "WEB-SETTINGS" &
                                (detail.sysname == "POWER-RESET" ||
                                 detail.sysname == "MACHINE-ID" ||
                                 detail.sysname == "APPLICATION-SETTINGS" ||
                                 detail.sysname == "REGISTER-PRE-SET-TEXT" ||
                                 detail.sysname == "EMAIL-ALERT" ||
                                 detail.sysname == "JOB-LOG" ||
                                 detail.sysname == "PORT-SETTINGS" ||
                                 detail.sysname == "STORAGE-BACKUP" ||
                                 detail.sysname == "CUSTOM-LINKS" ||
                                 detail.sysname == "OPERATION-MANUAL-DOWNLOAD" ||
                                 detail.sysname == "NETWORK-SETTINGS"))
                            {
                                value = false;
                            }
                            
                            // Looks the feature, subfeature and detail up again by name to write
                            // the value. A missing detail here throws and stops the whole walk,
                            // leaving earlier changes in place.
                            setSubFeatureDetail(feature.sysname,
                                subfeature.sysname,
                                detail.sysname,
                                value);

                        }
                    }
                }
            }
        }


        //
        // These are just convenience methods so you can set values in the
        // Acl.
        //
        //
        public void setFeatureAllow(string featureName, bool allow)
        {
            ValdaRex.MFPWebService.ACL_MAIN_FEATURE_TYPE feature = null;
            try
            {
                this.getMfpfeatureByRef(featureName, ref feature);
                feature.allow = allow;
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Throws if the feature or the subfeature is missing. The failure message goes to the
        /// trace before the rethrow.
        /// </summary>
        public void setSubFeatureAllow(string featureName, string subFeatureName, bool allow)
        {
            ValdaRex.MFPWebService.ACL_MAIN_FEATURE_TYPE feature = null;
            ValdaRex.MFPWebService.ACL_SUB_FEATURE_TYPE subfeature = null;

            try
            {
                this.getMfpfeatureByRef(featureName, ref feature);
                this.getMfpSubFeatureByRef(featureName, subFeatureName, ref subfeature);
                subfeature.allow = allow;
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Walks from feature to setting property to setting by sysname, for example PRINT,
        /// color-mode, MONOCHROME, and writes the setting's Value. The first missing level throws.
        /// </summary>
        public void setFeatureSetting(string featureName, string propertyName, string settingName, bool settingValue)
        {
            ValdaRex.MFPWebService.ACL_MAIN_FEATURE_TYPE feature = null;
            MFPWebService.ACL_PROPERTY_TYPE settingProp = null;
            MFPWebService.ACL_SETTING_TYPE setting = null;

            try
            {
                getMfpfeatureByRef(featureName, ref feature);
                getSettingPropertyByRef(ref feature, propertyName, ref settingProp);
                getSettingByRef(ref settingProp, settingName, ref setting);
                // The setting found is the one inside the document, so the write changes the
                // wrapped ACL.
                setting.Value = settingValue;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        //
        // This is a convenience method.
        //
        public void setSubFeatureDetail(string featureName, string subFeatureName, string detailName, bool bValue)
        {
            ValdaRex.MFPWebService.ACL_MAIN_FEATURE_TYPE feature = null;
            ValdaRex.MFPWebService.ACL_SUB_FEATURE_TYPE subfeature = null;
            ValdaRex.MFPWebService.ACL_DETAIL_TYPE detail = null;

            try
            {
                getMfpfeatureByRef(featureName, ref feature);
                getMfpSubFeatureByRef(featureName, subFeatureName, ref subfeature);
                getSubFeatureDetailByRef(ref subfeature, detailName, ref detail);
                detail.Value = bValue;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        //
        // This is a convenience method.
        //
        public bool getFeatureSetting(string featureName, string propertyName, string settingName)
        {
            bool bValue = false;
            ValdaRex.MFPWebService.ACL_MAIN_FEATURE_TYPE feature = null;
            ValdaRex.MFPWebService.ACL_PROPERTY_TYPE settingProp = null;
            ValdaRex.MFPWebService.ACL_SETTING_TYPE setting = null;
            
            try
            {
                feature = this.getMfpfeature(featureName);
                settingProp = getSettingProperty(feature, propertyName);
                setting = this.getSetting(settingProp, settingName);
                bValue = setting.Value;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }

            return bValue;
        }

        /// <summary>
        /// Scans the subfeature's details in order and returns the first with a matching sysname
        /// through detail. The ref subFeature is only read, never replaced.
        /// </summary>
        private void getSubFeatureDetailByRef(
            ref ValdaRex.MFPWebService.ACL_SUB_FEATURE_TYPE subFeature,
            string detailName,
            ref ValdaRex.MFPWebService.ACL_DETAIL_TYPE detail)
        {
            detail = null;

            if (subFeature != null &&
                subFeature.details != null)
            {
                foreach (System.Object obj in subFeature.details)
                {
                    // A null slot ends the scan. A detail stored after it is treated as not found.
                    if (obj == null)
                    {
                        break;
                    }

                    ValdaRex.MFPWebService.ACL_DETAIL_TYPE det =
                        (ValdaRex.MFPWebService.ACL_DETAIL_TYPE)obj;
                    if (det.sysname == detailName)
                    {
                        detail = det;
                        break;
                    }
                }
            }

            if (detail == null)
            {
                string message = System.String.Format(
                    "Detail named {0} not found in subfeature {1}", detailName, subFeature.sysname);
                System.Exception exm = new System.Exception(message);
                throw exm;
            }
        }
         

        /// <summary>
        /// This adds some additional support not available in the class itself. You can
        /// get a feature by name as well as by its position.
        /// </summary>
        /// <param name="name"></param>
        public ValdaRex.MFPWebService.ACL_MAIN_FEATURE_TYPE getMfpfeature(string name)
        {
            ValdaRex.MFPWebService.ACL_MAIN_FEATURE_TYPE feature = null;

            try
            {
                getMfpfeatureByRef(name, ref feature);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }

            return feature;
        }

        /// <summary>
        /// To keep (mostly) with the naming convention I'm using name to
        /// be the shorthand (sysname). If you are looking for a feature
        /// by it's longname you will have to override this routine
        /// yourself.
        /// </summary>
        /// <returns></returns>
        public System.Collections.ArrayList getSettingProperties(ValdaRex.MFPWebService.ACL_MAIN_FEATURE_TYPE feature)
        {
            System.Collections.ArrayList properties = new System.Collections.ArrayList();
            if (feature == null)
            {
                return properties;
            }

            if (feature.settingconstraints != null)
            {
                foreach (ValdaRex.MFPWebService.ACL_PROPERTY_TYPE prop in feature.settingconstraints)
                {
                    if (prop == null)
                    {
                        break;
                    }

                    properties.Add(prop);
                }
            }

            return properties;
        }

        /// <summary>
        /// To keep (mostly) with the naming convention I'm using name to
        /// be the shorthand (sysname). If you are looking for a feature
        /// by it's longname you will have to override this routine
        /// yourself.
        /// </summary>
        /// <returns></returns>
        public ValdaRex.MFPWebService.ACL_PROPERTY_TYPE getSettingProperty(
            ValdaRex.MFPWebService.ACL_MAIN_FEATURE_TYPE feature, string propname)
        {
            ValdaRex.MFPWebService.ACL_PROPERTY_TYPE prop = null;

            try
            {
                getSettingPropertyByRef(ref feature, propname, ref prop);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }

            return prop;
        }
        /// <summary>
        /// Returns the property's setting with that sysname or throws. settingProp must be
        /// non-null.
        /// </summary>
        public ValdaRex.MFPWebService.ACL_SETTING_TYPE getSetting(
            ValdaRex.MFPWebService.ACL_PROPERTY_TYPE settingProp, string settingName)
        {
            ValdaRex.MFPWebService.ACL_SETTING_TYPE setting = null;

            try
            {
                getSettingByRef(ref settingProp, settingName, ref setting);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }

            return setting;
        }

        /// <summary>
        /// This adds some additional support not available in the class itself. You can
        /// get a feature by name as well as by its position.
        /// </summary>
        /// <param name="name"></param>
        public System.Collections.ArrayList getSubFeatures(ValdaRex.MFPWebService.ACL_MAIN_FEATURE_TYPE feature)
        {
            System.Collections.ArrayList subfeatures = new System.Collections.ArrayList();
            if (feature != null &&
                feature.subfeature != null)
            {
                foreach (ValdaRex.MFPWebService.ACL_SUB_FEATURE_TYPE subfeature in feature.subfeature)
                {
                    if (subfeature == null)
                        break;
                    subfeatures.Add(subfeature);
                }
            }

            return subfeatures;
        }

        /// <summary>
        /// This adds some additional support not available in the class itself. You can
        /// get a details by name as well as by its position.
        /// </summary>
        /// <param name="name"></param>
        public System.Collections.ArrayList getSubFeatureDetails(ValdaRex.MFPWebService.ACL_SUB_FEATURE_TYPE subFeature)
        {
            System.Collections.ArrayList details = new System.Collections.ArrayList();

            if (subFeature != null &&
                subFeature.details != null)
            {
                foreach (MFPWebService.ACL_DETAIL_TYPE detail in subFeature.details)
                {
                    if (detail == null)
                    {
                        break;
                    }
                    details.Add(detail);
                }
            }
            return details;
        }

        // This just extracts the detail.
        public ValdaRex.MFPWebService.ACL_DETAIL_TYPE getSubFeatureDetail(
            ValdaRex.MFPWebService.ACL_SUB_FEATURE_TYPE subFeature, string name)
        {
            ValdaRex.MFPWebService.ACL_DETAIL_TYPE detail = null;

            if (subFeature != null &&
                subFeature.details != null)
            {
                foreach (ValdaRex.MFPWebService.ACL_DETAIL_TYPE det in subFeature.details)
                {
                    if (det == null)
                    {
                        break;
                    }

                    if (det.sysname == name)
                    {
                        detail = det;
                        break;
                    }
                }
            }

            if (detail == null)
            {
                string message = System.String.Format(
                    "Detail named {0} not found in subfeature {1}", name, subFeature.sysname);
                System.Exception exm = new System.Exception(message);
                throw exm;
            }

            return detail;
        }

        /// <summary>
        /// Copies the property's settings into a new list. The list is empty, not null, when the
        /// property or its setting array is null, and stops at the first null entry.
        /// </summary>
        public System.Collections.ArrayList getSettings(ValdaRex.MFPWebService.ACL_PROPERTY_TYPE property)
        {
            System.Collections.ArrayList settings = new System.Collections.ArrayList();
            if (property != null &&
                property.setting != null)
            {
                foreach (ValdaRex.MFPWebService.ACL_SETTING_TYPE setting in property.setting)
                {
                    if (setting == null)
                    {
                        break;
                    }
                    settings.Add(setting);
                }
            }

            return settings;
        }

        #region "private ref methods"
        /// <summary>
        /// Core feature lookup behind every feature-level method. It throws when the document has
        /// no feature array, otherwise takes the first sysname match. For example, COPY in [PRINT,
        /// COPY] gives the second entry, while COPY in [PRINT, null, COPY] throws because the null
        /// ends the scan.
        /// </summary>
        private void getMfpfeatureByRef(string name, ref ValdaRex.MFPWebService.ACL_MAIN_FEATURE_TYPE feature)
        {
            feature = null;

            if (_xmldocacl.mfpfeature == null)
            {
                string message = System.String.Format("Features are not supported for this ACL.");
                System.Exception exm = new System.Exception(message);
                throw exm;
            }

            foreach (ValdaRex.MFPWebService.ACL_MAIN_FEATURE_TYPE feat in _xmldocacl.mfpfeature)
            {
                if (feat == null)
                {
                    break;
                }

                if (name == feat.sysname)
                {
                    feature = feat;
                    break;
                }
            }

            if (feature == null)
            {
                string message = string.Format("ACL_MAIN_FEATURE_TYPE not found with name={0}.", name);
                System.Exception exm = new System.Exception(message);
                throw exm;
            }
        }

        /// <summary>
        /// Finds the feature, then the subfeature named subFeatureName inside it. Throws if the
        /// document has no features, the feature is missing or has no subfeature array, or no
        /// subfeature matches before a null slot or the end.
        /// </summary>
        private void getMfpSubFeatureByRef(
            string featureName, string subFeatureName,
            ref ValdaRex.MFPWebService.ACL_SUB_FEATURE_TYPE subFeature)
        {
            subFeature = null;

            if (_xmldocacl.mfpfeature == null)
            {
                string message = System.String.Format("Features are not supported for this ACL.");
                System.Exception exm = new System.Exception(message);
                throw exm;
            }

            try
            {
                ValdaRex.MFPWebService.ACL_MAIN_FEATURE_TYPE objMainFeature = null;
                this.getMfpfeatureByRef(featureName, ref objMainFeature);

                if (objMainFeature == null)
                {
                    string message = string.Format("ACL_MAIN_FEATURE_TYPE not found with name={0}.", featureName);
                    System.Exception exm = new System.Exception(message);
                    throw exm;
                }

                // A feature can exist without a subfeature array. Asking for any subfeature of it
                // fails here with its own message.
                if (objMainFeature.subfeature == null)
                {
                    string message = string.Format("No ACL_SUB_FEATURE_TYPE found for feature={0}.", featureName);
                    System.Exception exm = new System.Exception(message);
                    throw exm;
                }

                foreach (ValdaRex.MFPWebService.ACL_SUB_FEATURE_TYPE subfeatures in objMainFeature.subfeature)
                {
                    if (subfeatures == null)
                    {
                        break;
                    }

                    if (subFeatureName == subfeatures.sysname)
                    {
                        subFeature = subfeatures;
                        break;
                    }
                }

                if (subFeature == null)
                {
                    string message = string.Format("Sub feature {0} not found for feature {1}.", subFeatureName, featureName);
                    System.Exception exm = new System.Exception(message);
                    throw exm;
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Scans settingProp.setting for the first matching sysname. A null array, a null slot
        /// before the match or no match at all ends in the not-found exception. settingProp must be
        /// non-null.
        /// </summary>
        private void getSettingByRef(
            ref ValdaRex.MFPWebService.ACL_PROPERTY_TYPE settingProp, string settingName,
            ref ValdaRex.MFPWebService.ACL_SETTING_TYPE setting)
        {
            setting = null;

            if (settingProp.setting != null)
            {
                foreach (ValdaRex.MFPWebService.ACL_SETTING_TYPE settings in settingProp.setting)
                {
                    if (settings == null)
                    {
                        break;
                    }

                    if (settingName == settings.sysname)
                    {
                        setting = settings;
                        break;
                    }
                }
            }

            if (setting == null)
            {
                string message = System.String.Format(
                    "ACL_SETTING_TYPE not found with name={0} for property={1}.",
                    settingName, settingProp.sysname);
                System.Exception exm = new System.Exception(message);
                throw exm;
            }
        }

        /// <summary>
        /// Finds the feature's setting property by sysname in settingconstraints. Throws when none
        /// matches before a null slot or the end; feature must be non-null.
        /// </summary>
        private void getSettingPropertyByRef(
            ref ValdaRex.MFPWebService.ACL_MAIN_FEATURE_TYPE feature, string propname,
            ref ValdaRex.MFPWebService.ACL_PROPERTY_TYPE settingProp)
        {
            settingProp = null;

            if (feature.settingconstraints != null)
            {
                foreach (ValdaRex.MFPWebService.ACL_PROPERTY_TYPE props in feature.settingconstraints)
                {
                    if (props == null)
                    {
                        break;
                    }

                    if (propname == props.sysname)
                    {
                        settingProp = props;
                        break;
                    }
                }
            }

            if (settingProp == null)
            {
                string message = System.String.Format(
                    "ACL_PROPERTY_TYPE not found with name={0} for feature={1}.",
                    propname, feature.sysname);
                System.Exception exm = new System.Exception(message);
                throw exm;
            }
        }
        #endregion


        /// <summary>
        /// Serializes the document back to XML, read back from the UTF-8 the serializer writes.
        /// GetBuffer is trimmed to ms.Length because the buffer is usually larger than the data
        /// written.
        /// </summary>
        public override string ToString()
        {
            string aclstring = null;
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            
            try
            {
                System.Xml.Serialization.XmlSerializer ser
                    = new System.Xml.Serialization.XmlSerializer(typeof(ValdaRex.MFPWebService.ACL_DOC_TYPE));
                // The serializer writes the whole document tree, including every allow flag and
                // Value changed through this wrapper.
                ser.Serialize(ms, this._xmldocacl);
                aclstring = System.Text.Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
                ms.Close();
            }
            catch (System.Exception ex)
            {
                ms.Close();
                throw ex;
            }

            return aclstring;
        }
	



    }
}
