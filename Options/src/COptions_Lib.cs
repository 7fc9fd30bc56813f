/*
 * Builds, looks up, merges and stores per-section option trees. Static sections are read from
 * embedded XML (readOptions) and condensed into live copies whose values are gated by the licence
 * held in _licenseInfo (condenseOptions). Saved live files are loaded per folder (loadOptions) and
 * merged onto those fresh copies (update), and the result is written back as one XML file per
 * section under one folder per user (saveOptions). find searches a section map or an item list and
 * descends into subitems. Each public WelbeTix method catches, logs and returns WD_FAILURE, and
 * update(CSettings, ref CSettings) also rethrows.
 */
using System;
using WDBase;
using System.Collections.Generic;

using System.IO;
// for serialization
using System.Runtime.Serialization.Formatters.Binary;

using System.Xml;
using System.Xml.Serialization;

[Serializable()]
public class COptions_Lib
{

    /// <summary>
    /// Read only by OdilNotPlatformReady; a null here makes that check throw as soon as an item of
    /// type b carries feature grades.
    /// </summary>
    private LicenseInfo _licenseInfo = null;


    public COptions_Lib(LicenseInfo licenseInfo)
    {
        _licenseInfo = licenseInfo;
    }

    /// <summary>
    /// find a option by its token by searching all sections
    /// </summary>
    /// <param name="options">WD_A_OPTIONDATA</param>
    /// <param name="option">ref COptionDataItem</param>
    /// <param name="token">string</param>
    /// <returns>WelbeTix</returns>
    public WelbeTix find(WD_A_OPTIONDATA options, out COptionDataItem option, string token)
    {
        // Starts as failure, so an empty section map reports failure. The success test at the top
        // of the loop stops before the next section, so the first section holding the token wins.
        WelbeTix wdr = WelbeTix.WD_FAILURE;
        option = null;
        try
        {
            foreach (KeyValuePair<string, COptionData> kvp in options)
            {
                if (wdr == WelbeTix.WD_SUCCESS) { break; }
                // Each inner call first resets option to null, so when no section matches, option
                // ends null.
                wdr = find(kvp.Value.options, out option, token);
            }
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); }
        return wdr;
    }

    /// <summary>
    /// find a option by its token by searching all sections
    /// </summary>
    /// <param name="options">WD_A_OPTIONDATA_LIVE</param>
    /// <param name="option"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    public WelbeTix find(WD_A_OPTIONDATA_LIVE options, out COptionDataItem_Live option, string token)
    {
        WelbeTix wdr = WelbeTix.WD_FAILURE;
        option = null;
        try
        {
            foreach (KeyValuePair<string, COptionData_Live> kvp in options)
            {
                if (wdr == WelbeTix.WD_SUCCESS) { break; }
                // Sections are visited in the dictionary's enumeration order, and the first
                // section holding the token wins, as in the non-live overload.
                wdr = find(kvp.Value.options, out option, token);
            }
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); }
        return wdr;
    }

    public static WelbeTix find(List<COptionDataItem> odis, out COptionDataItem po, string psToken)
    {
        WelbeTix wdr = WelbeTix.WD_FAILURE;
        po = null;
        try
        {
            // An empty list leaves WD_FAILURE and a null po; a null list throws on Count and is
            // caught here as failure.
            if (odis.Count > 0)
            {
                CFindToken ctoken = new CFindToken(psToken);
                // A whole level is searched before descending. For [A with subitems [X], B], token
                // B is found here without entering A, while X is found through A's subitems below.
                po = odis.Find(ctoken.matches);
                if (po == null)
                {
                    // Children are tried in order and the loop stops at the first subtree that
                    // succeeds; each failed child call sets po back to null.
                    foreach (COptionDataItem oChild in odis)
                    {
                        wdr = find(oChild.subitems, out po, psToken);
                        if (wdr == WelbeTix.WD_SUCCESS) { break; }
                    }
                }
                else
                {
                    wdr = WelbeTix.WD_SUCCESS;
                }
            }
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); }
        return wdr;
    }

    public static WelbeTix find(List<COptionDataItem_Live> odils, out COptionDataItem_Live poil, string psToken)
    {
        WelbeTix wdr = WelbeTix.WD_FAILURE;
        poil = null;
        try
        {
            if (odils.Count > 0)
            {
                CFindToken ctoken = new CFindToken(psToken);
                poil = odils.Find(ctoken.matches);
                if (poil == null)
                {
                    foreach (COptionDataItem_Live odil_Child in odils)
                    {
                        // Children without a subitems list are skipped instead of searched.
                        if (odil_Child.subitems != null)
                        {
                            wdr = find(odil_Child.subitems, out poil, psToken);
                            if (wdr == WelbeTix.WD_SUCCESS) { break; }
                        }
                    }
                }
                else
                {
                    wdr = WelbeTix.WD_SUCCESS;
                }
            }
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); }
        return wdr;
    }


    public WelbeTix condenseOptions(WD_A_OPTIONDATA options_data,
                                    out WD_A_OPTIONDATA_LIVE options_data_live)
    {
        WelbeTix wdr = WelbeTix.WD_SUCCESS;
        options_data_live = null;
        try
        {
            // The live map gets the same keys as the static map, and each section copies
            // wd_data_version and section name before its items are condensed.
            options_data_live = new WD_A_OPTIONDATA_LIVE();
            COptionData option_section;
            COptionData_Live option_section_live;
            foreach (KeyValuePair<string, COptionData> kvp1 in options_data)
            {
                option_section = kvp1.Value;
                option_section_live = new COptionData_Live();
                option_section_live.wd_data_version = option_section.wd_data_version;
                option_section_live.section = option_section.section;
                condenseOptionItems(option_section.options, out option_section_live.options);
                options_data_live.Add(kvp1.Key, option_section_live);
            }
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); }
        return wdr;
    }


    /// <summary>
    /// Converts one list level and recurses into subitems. Items displayed as DD_EXCLUSIVE_CLICK
    /// form a radio group per list, which must end with exactly one item whose value reads true; a
    /// null value is stored as False.
    /// </summary>
    private WelbeTix condenseOptionItems(List<COptionDataItem> odis,
                                         out List<COptionDataItem_Live> odils)
    {
        WelbeTix wdr = WelbeTix.WD_SUCCESS;
        odils = null;
        try
        {
            odils = new List<COptionDataItem_Live>();
            // Holds the token of the last exclusive item seen; it only marks that the list has a
            // radio group and names that group in the error.
            string favoriteToken = null;
            int iDefaultCount = 0;
            // odil related to one odi
            COptionDataItem_Live odil;
            foreach (COptionDataItem odi in odis)
            {
                // create one odil related to one odi
                this.condenseOptionItem(odi, out odil);
                if (odi.display == COptionDataItem.Display.DD_EXCLUSIVE_CLICK)
                {
                    favoriteToken = odi.token;
                    if (odi.value != null)
                    {
                        // The comparison ignores case. Example: exclusive values "true", "False"
                        // and null give iDefaultCount 1, so the check passes and the null item
                        // becomes "False"; two "True" values give 2 and raise the excess error.
                        if (odi.value.ToUpper() == true.ToString().ToUpper())
                        {
                            iDefaultCount++;
                            odil.value = odi.value;
                        }
                    }
                    else
                    {
                        odil.value = false.ToString();
                    }
                }

                // The item is added before its subitems are built; odil is a reference, so the
                // later assignment to odil.subitems still shows in the list.
                odils.Add(odil);
                if (odi.subitems != null && odi.subitems.Count > 0)
                {
                    odil.subitems = new List<COptionDataItem_Live>();
                    // Each nested list is counted on its own, so radio groups never span levels.
                    condenseOptionItems(odi.subitems, out odil.subitems);
                }
            }


            // safeguard for the option default item must only be one!
            if (!String.IsNullOrEmpty(favoriteToken))
            {
                // The check runs after the whole list is converted; the throw is caught below,
                // turning into WD_FAILURE while odils already holds every converted item.
                if (iDefaultCount == 0)
                {
                    throw new WDException("No default radio value was set statically for an array including token: " + favoriteToken);
                }
                if (iDefaultCount > 1)
                {
                    throw new WDException("Excessive number of radio values set statically for an array including token: " + favoriteToken);
                }
            }
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); }
        return wdr;
    }

    /// <summary>
    /// Copies value, token, type and featureGrades. When OdilNotPlatformReady reports the item
    /// unavailable under the current licence, the value is forced to False and the settings branch
    /// is skipped.
    /// </summary>
    private WelbeTix condenseOptionItem(COptionDataItem odi, out COptionDataItem_Live odil)
    {
        WelbeTix wdr = WelbeTix.WD_SUCCESS;
        odil = new COptionDataItem_Live();
        try
        {
            odil.value = odi.value;
            odil.token = odi.token;
            odil.type = odi.type;
            odil.featureGrades = odi.featureGrades;
            bool bOdiNotReady = OdilNotPlatformReady(odil);
            if (bOdiNotReady)
            {
                odil.value = false.ToString();
            }
            else
            {
                if (odi.settings != null)
                {
                    EventLogger.DeepCopy(odi.settings, out odil.settings);
                }
                // For the licence_type token, pairs are produced by passing the executing
                // assembly's version to ds and calling createSettings instead of reading them from
                // XML. This writes into odil.settings, so that item's static data must carry
                // settings or the method returns WD_FAILURE.
                if (odi.token == UTokens.licence_type.ToString()) // create the settings that are not in the xml
                {
                    Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                    ds settingCreator = new ds(ver);
                    settingCreator.createSettings(out odil.settings.pairs);
                }
            }
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); }
        return wdr;
    }

    /// <summary>
    /// read the embedded static options file
    /// </summary>
    /// <param name="options_data">out COptionData</param>
    /// <param name="sectionName">string</param>
    /// <returns>WelbeTix</returns>
    public WelbeTix readOptions(out COptionData optionData,
                                string sectionName)
    {
        WelbeTix wdr = WelbeTix.WD_SUCCESS;
        optionData = null;
        try
        {
            // The embedded resource name is built from the section name, e.g. section General
            // gives Options.StaticXML.General.xml.
            string path = "Options.StaticXML." + sectionName + ".xml";
            // this performs the deserialization
            COptions_Base.ReadXmlResource<COptionData>(path, out optionData);
            // Parent tokens are filled in right after deserialization, so callers receive every
            // nested item already linked to its parent.
            addDefaultFavorites(optionData.options);
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); }
        return wdr;
    }

    /// <summary>
    /// set the super item token of every nested sub item that has none
    /// </summary>
    /// <param name="odis"></param>
    public WelbeTix addDefaultFavorites(List<COptionDataItem> odis)
    {
        WelbeTix wdr = WelbeTix.WD_SUCCESS;
        try
        {
            // Walks the tree depth-first. A direct child with an empty superItemToken receives its
            // parent's token, and a non-empty one is kept. Example: A with children B (empty) and
            // C (superItemToken D) ends with B pointing to A and C still pointing to D.
            foreach (COptionDataItem odi in odis)
            {
                // Every item needs a non-null subitems list here; a null one throws and ends the
                // walk with WD_FAILURE.
                if (odi.subitems.Count > 0)
                {
                    foreach (COptionDataItem odiChild in odi.subitems)
                    {
                        if (string.IsNullOrEmpty(odiChild.superItemToken))
                        {
                            odiChild.superItemToken = odi.token;
                        }
                    }
                    addDefaultFavorites(odi.subitems);
                }
            }
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); }
        return wdr;
    }

    /// <summary>
    /// Save the options data of each user-id in the container
    /// to an individual folder per user-id
    /// </summary>
    /// <param name="a_aodl"></param>
    /// <param name="psPath">save path</param>
    /// <returns></returns>
    public WelbeTix saveOptions(WD_A_A_OPTIONDATA_LIVE a_aodl,
                                string psPath,
                                bool asTranslateFileName)
    {
        WelbeTix wdr = WelbeTix.WD_SUCCESS;
        try
        {
            // The base folder check must succeed before any user is written.
            if ((EventLogger.ExistDirectory(psPath)) != WelbeTix.WD_SUCCESS)
            {
                throw new WDException("Failed to Create SaveXML_AAODL base save folder: " + psPath); ;
            }

            WD_A_OPTIONDATA_LIVE odil_container = null;
            string userid;
            string s = null;
            foreach (KeyValuePair<string, WD_A_OPTIONDATA_LIVE> kvp in a_aodl)
            {
                userid = kvp.Key;

                // With asTranslateFileName, invalid file-name characters in the user id are
                // replaced before it becomes a folder name. One id that cannot be translated
                // throws and stops saving every later user.
                if (asTranslateFileName)
                {
                    if ((EventLogger.ReplaceInvalidFileNameCharacters(ref userid, true)) != WelbeTix.WD_SUCCESS)
                    {
                        throw new WDException("Failed to translate user account to file name, data will not be saved: " + userid);
                    }
                }

                // Each user gets the folder psPath/userid. Null containers are skipped without
                // error, and the per-user result is not checked, so a failure there does not stop
                // the other users.
                s = EventLogger.CombinePath(psPath, userid);
                odil_container = kvp.Value;
                if (odil_container != null)
                {
                    saveOptions(odil_container, s);
                }
            }
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); }
        return wdr;
    }

    /// <summary>
    /// save individual user id specific options data into folder
    /// </summary>
    /// <param name="odil"></param>
    /// <param name="psPath"></param>
    /// <returns></returns>
    public WelbeTix saveOptions(WD_A_OPTIONDATA_LIVE odil,
                                string psPath)
    {
        WelbeTix wdr = WelbeTix.WD_SUCCESS;
        try
        {
            if ((EventLogger.ExistDirectory(psPath)) != WelbeTix.WD_SUCCESS)
            {
                throw new WDException("Failed to Create XML save folder: " + psPath); ;
            }
            string section;
            COptionData_Live odil_section;
            string s;
            foreach (KeyValuePair<string, COptionData_Live> kvp in odil)
            {
                section = kvp.Key;
                odil_section = kvp.Value;
                // The key must equal the section name stored inside the data, because loadOptions
                // keys loaded files by that stored name rather than by file name. A mismatch
                // throws and stops the remaining sections.
                if (odil_section.section != section)
                {
                    throw new WDException(odil_section.section + " : Mismatched XML section in internal data: " + section);
                }
                // Each section is written to <section>.xml in the user's folder, replacing any
                // existing file.
                s = EventLogger.CombinePath(psPath, section + ".xml");
                saveOptionsLiveData(odil_section, s);
            }
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); }
        return wdr;
    }

    public WelbeTix saveOptionsLiveData(COptionData_Live odil,
                                        string fullPath)
    {
        WelbeTix wdr = WelbeTix.WD_SUCCESS;
        try
        {
            XmlSerializer mySerializer = new XmlSerializer(typeof(COptionData_Live));
            FileStream writer = new FileStream(fullPath, FileMode.Create);
            mySerializer.Serialize(writer, odil);
            writer.Close();
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); }
        return wdr;
    }

    public WelbeTix saveOptionsData(COptionData odi,
                                    string fullPath)
    {
        WelbeTix wdr = WelbeTix.WD_SUCCESS;
        try
        {
            XmlSerializer mySerializer = new XmlSerializer(typeof(COptionData));
            FileStream writer = new FileStream(fullPath, FileMode.Create);
            mySerializer.Serialize(writer, odi);
            writer.Close();
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); }
        return wdr;
    }

    /// <summary>
    /// Merge loaded options with loaded initialization options.
    /// source ODIL saved and retrieved based on current options data 
    /// </summary>
    /// <param name="a_aodildestination">fresh A_AODIL</param>
    /// <param name="a_aodilsource">newly loaded A_AODIL</param>
    /// <returns></returns>
    public WelbeTix update(WD_A_OPTIONDATA_LIVE a_aodildestination,
                           WD_A_OPTIONDATA_LIVE a_aodilsource)
    {
        // Merges saved data into the fresh map section by section. Sections found only in the
        // source are dropped, and sections found only in the destination keep their defaults.
        WelbeTix wdr = WelbeTix.WD_SUCCESS;
        try
        {
            string section;
            COptionData_Live odil_section_source, odil_section_destination;
            foreach (KeyValuePair<string, COptionData_Live> kvp in a_aodilsource)
            {
                section = kvp.Key;
                odil_section_source = kvp.Value;
                if (a_aodildestination.ContainsKey(section))
                {
                    odil_section_destination = a_aodildestination[section];
                    update(odil_section_destination, odil_section_source);
                }
            }
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); }
        return wdr;
    }

    public WelbeTix update(COptionData_Live odilsec_dest,
                           COptionData_Live odilsec_source)
    {
        WelbeTix wdr = WelbeTix.WD_SUCCESS;
        try
        {
            if (odilsec_dest.section != odilsec_source.section)
            {
                throw new WDException(string.Format("Data section name mismatch {0} <> {1}", odilsec_dest.section, odilsec_source.section));
            }
            // A source with a newer data version is rejected, and equal or older versions are
            // merged. For example, source 3 into destination 4 proceeds, while source 5 into
            // destination 4 throws.
            if (odilsec_source.wd_data_version > odilsec_dest.wd_data_version)
            {
                throw new WDException(string.Format("Data version error, merge failed in {0} : Source data {1} newer than target Application {2} Please Update this application to its latest version.",
                    odilsec_dest.section, odilsec_source.wd_data_version, odilsec_dest.wd_data_version));
            }
            update(odilsec_dest.options, odilsec_source.options);
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); }
        return wdr;
    }

    /// <summary>
    /// Matches items by token within this one list level. Source items whose token the destination
    /// lacks are discarded, and destination items missing from the source keep their fresh values.
    /// </summary>
    public WelbeTix update(List<COptionDataItem_Live> odilsectionoptions_dest,
                           List<COptionDataItem_Live> odilsectionoptions_source)
    {
        WelbeTix wdr = WelbeTix.WD_SUCCESS;
        try
        {
            // the destination is the authoritative version for token and type of each option
            CFindToken ctoken;
            COptionDataItem_Live odil_find_match;
            foreach (COptionDataItem_Live odil_source in odilsectionoptions_source)
            {
                ctoken = new CFindToken(odil_source.token);
                odil_find_match = odilsectionoptions_dest.Find(ctoken.matches);
                if (odil_find_match != null)
                {
                    if (odil_find_match.token != odil_source.token)
                    {
                        throw new WDException(string.Format("ODIL token mismatch {0} <> {1}", odil_find_match.token, odil_source.token));
                    }
                    // A type change for the same token aborts the rest of this list with
                    // WD_FAILURE.
                    if (odil_find_match.type != odil_source.type)
                    {
                        throw new WDException(string.Format("ODIL type mismatch {0} <> {1}", odil_find_match.type, odil_source.type));
                    }
                    // The bulkChecked flags are taken from the source even when the value itself
                    // is forced to False below.
                    odil_find_match.bulkChecked = odil_source.bulkChecked;
                    odil_find_match.bulkCheckedSettings = odil_source.bulkCheckedSettings;
                    // Licence availability is re-evaluated on the destination item, so a saved
                    // True for a feature that is no longer licensed comes back as False.
                    bool bOdiNotReady = OdilNotPlatformReady(odil_find_match);
                    if (bOdiNotReady)
                    {
                        odil_find_match.value = false.ToString();
                    }
                    else
                    {
                        odil_find_match.value = odil_source.value;
                        // When no settings were saved, the default settings are kept.
                        if (odil_find_match.settings != null && odil_source.settings != null)
                        {
                            // Settings of different types cannot be merged, and the mismatch
                            // aborts the remaining items.
                            if (odil_find_match.settings.type != odil_source.settings.type)
                            {
                                throw new WDException(string.Format("Invalid settings in {0}: settings type({1})", odil_source.token, odil_source.settings.type));
                            }
                            // The target is passed by ref because the non-fixed branch replaces
                            // the destination's whole settings object.
                            update(odil_source.settings, ref odil_find_match.settings);
                        }
                    }
                    // Recursion pairs the destination's subitems with the matching source item's
                    // subitems.
                    if (odil_find_match.subitems != null)
                    {
                        update(odil_find_match.subitems, odil_source.subitems);
                    }
                }
            }
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); }
        return wdr;
    }

    /// <summary>
    /// update Target CSettings.pairs for fixed lenght pairs list options, 
    /// else bypass target and make target a whole new settings object.
    /// </summary>
    /// <param name="source">from loaded xml</param>
    /// <param name="target">reset per app</param>
    public WelbeTix update(CSettings source, ref CSettings target)
    {
        WelbeTix wdr = WelbeTix.WD_SUCCESS;
        // Unlike the other methods, this one logs and then rethrows, so the list-level update
        // stops there and reports WD_FAILURE.
        try
        {
            // A fixed pairs list keeps the target's set of pairs and copies only their v values,
            // while regedits, strings and bulkMerge are replaced outright. Example: target {a:1,
            // b:2} merged with source {b:5, c:9} gives {a:1, b:5}, and c is ignored.
            if (target.pairsListIsFixed)
            {
                target.regedits = source.regedits;
                target.strings = source.strings;
                target.bulkMerge = source.bulkMerge;
                foreach (CPair pair_target in target.pairs)
                {
                    foreach (CPair pair_source in source.pairs)
                    {
                        // Every source pair with the same k is applied in turn, so if the source
                        // repeats a k, the last one wins.
                        if (pair_target.k == pair_source.k)
                        {
                            pair_target.v = pair_source.v;
                        }
                    }

                }
            }
            else
            {
                // Otherwise the target becomes the copy that EventLogger.DeepCopy produces from
                // the source.
                EventLogger.DeepCopy(source, out target);
            }
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); throw ex; }
        return wdr;
    }

    /// <summary>
    /// Load all the live options data files found in a folder
    /// </summary>
    /// <param name="path"></param>
    /// <param name="a_aodil"></param>
    /// <returns></returns>
    public WelbeTix loadOptions(string path,
                                        out WD_A_OPTIONDATA_LIVE a_aodil)
    {
        WelbeTix wdr = WelbeTix.WD_SUCCESS;
        a_aodil = null;
        try
        {
            List<string> lspath_optionxml_files;
            // Every file matching * in the folder is read as live data, not only .xml files.
            EventLogger.GetMatchingFiles(out lspath_optionxml_files, path, "*", false);

            a_aodil = new WD_A_OPTIONDATA_LIVE();
            COptionData_Live odil;
            foreach (string lspath_xml_file in lspath_optionxml_files)
            {
                odil = new COptionData_Live();
                // One unreadable file throws and fails the whole load.
                if ((readOptionsLiveData(out odil, lspath_xml_file)) != WelbeTix.WD_SUCCESS)
                {
                    throw new WDException("Failed to load live options data " + lspath_xml_file);
                }
                // Entries are keyed by the section name stored in the file, so when two files hold
                // the same section, only the one read last remains.
                a_aodil[odil.section] = odil;
            }

            // An empty folder yields an empty map and WD_FAILURE.
            if (a_aodil == null || a_aodil.Count == 0)
            {
                wdr = WelbeTix.WD_FAILURE;
            }
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); }
        return wdr; 
    }

    public WelbeTix readOptionsLiveData(out COptionData_Live odil,
                                        string fullPath)
    {
        WelbeTix wdr = WelbeTix.WD_SUCCESS;
        odil = null;
        try
        {
            XmlSerializer mySerializer = new XmlSerializer(typeof(COptionData_Live));
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // DTDs are prohibited and no resolver is set, so the reader neither processes DTDs nor
            // fetches external resources while deserializing.
            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
            readerSettings.XmlResolver = null;
            using (FileStream myFileStream = new FileStream(fullPath, FileMode.Open))
            using (XmlReader reader = XmlReader.Create(myFileStream, readerSettings))
            {
                // Call the Deserialize method and cast to the object type.
                odil = mySerializer.Deserialize(reader) as COptionData_Live;
            }
        }
        catch (Exception ex) { wdr = WelbeTix.WD_FAILURE; FileLogger.LogException(ex); }
        return wdr;
    }

    /// <summary>
    /// Returns true when the item must be forced to False under the current licence. Only items of
    /// type b with featureGrades are tested, and any single grade condition is enough. An empty
    /// type throws to the caller's catch.
    /// </summary>
    private bool OdilNotPlatformReady(COptionDataItem_Live odil)
    {
        bool rb = false;
        if (string.IsNullOrEmpty(odil.type))
        {
            throw new WDException("Invalid type for odil : " + odil.token);
        }
        else
            if (odil.featureGrades != null && odil.type == "b")
            {
                // Each grade is tested on its own. For example, an item graded both SECURE and
                // NETWORKABLE is blocked if either _licenseInfo.lf0.s77 or _licenseInfo.lf0.nw91
                // is false.
                if (odil.featureGrades.Contains(FeatureGrade.SECURE.ToString()))
                {
                    if (!_licenseInfo.lf0.s77)
                    {
                        rb = true;
                    }
                }
                if (odil.featureGrades.Contains(FeatureGrade.NETWORKABLE.ToString()))
                {
                    if (!_licenseInfo.lf0.nw91)
                    {
                        rb = true;
                    }
                }
                if (odil.featureGrades.Contains(FeatureGrade.MULTIUSER.ToString()))
                {
                    // MULTIUSER items are blocked when _licenseInfo.lf0.mu2 is true, not when it
                    // is false as in the two tests above.
                    if (_licenseInfo.lf0.mu2)
                    {
                        rb = true;
                    }
                }
                if (odil.featureGrades.Contains(FeatureGrade.EXCLUDE_XPH.ToString()))
                {
                    // EXCLUDE_XPH items are blocked whenever dk.demoP() returns true.
                    if (dk.demoP())
                    {
                        rb = true;
                    }
                }
            }
        return rb;
    }
}
