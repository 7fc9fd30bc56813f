using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using WDBase;

namespace EVVELOR
{
    public class CBulkOptionsWrapper : IDisposable
	{
        public event EventArgsOptionsClosing.dPassMe Event_BulkWrapperClosing;
        
        private frmOptions m_frmOptions;        
        private COptions_Base options;
        
        private bool m_isDisposed = false;
        
        private string openHint;
        private string openOptionSetName;
        
        public CBulkOptionsWrapper()
        {                   
        }
        #region Dispose
        void IDisposable.Dispose()
        {
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!m_isDisposed)
            {
                m_isDisposed = true;
                if (disposing)
                {
                    if (m_frmOptions != null)
                    {
                        m_frmOptions.Dispose();
                    }
                    GC.SuppressFinalize(this);
                }
            }
        }
        ~CBulkOptionsWrapper()
        {
            Dispose(false);
        }
        #endregion

        #region LoadAndShowDialog
        public WelbeTix LoadAndShowDialog(string bulkEndPart)
        {
            WelbeTix res = WelbeTix.DD_OK;
            try
            {
                openHint = bulkEndPart;
                StartArgs_FrmOptions soa = new StartArgs_FrmOptions();
                soa.optionsMode = OptionsMode.Bulk;

                m_frmOptions = new frmOptions(soa);
                m_frmOptions.Event_FormReallyClosing += this.EventHandler_FormReallyClosing;
                m_frmOptions.Event_Command += this.EventHandler_OptionsFormCommand;
                m_frmOptions.Event_LoadBulk_OBFE += this.EventHandler_LoadBulk_OBFE;
                m_frmOptions.Event_SaveBulk += this.EventHandler_SaveBulk;
                m_frmOptions.Event_DeleteBulk += this.EventHandler_DeleteBulk;

                m_frmOptions.LoadAndShowDialog();
            }
            catch (Exception ex)
            {
                res = WelbeTix.DDERR_GENERIC;
                FileLogger.LogException(ex);
            }            
            return res;
        }
        #endregion

		#region EventHandler_LoadBulk_OBFE
        public WelbeTix EventHandler_LoadBulk_OBFE(ref COptionsBucket_ForEditing ob_fe)
        {
            WelbeTix res = WelbeTix.DD_OK;
            try
            {
                string trueFolder;
                if (EventHelp_GetListOfBulkOptionSetsPerPromptForLoad(out trueFolder) == WelbeTix.DD_OK) // on DD_OK, trueFolder is a good and actual path
                {
                    options = new COptions_Base(OptionsMode.Bulk, false, trueFolder, openOptionSetName);
                    options.SetLicenseInfo(new LicenseInfo(OperationCode.Phase00, string.Empty, null, 0, 0));
                    res = options.GetOptions_ForEditing(ref ob_fe);                        
                    ob_fe.bulkSetName = openOptionSetName;
                }
            }
            catch (Exception ex)
            {
                res = WelbeTix.DDERR_GENERIC;
                FileLogger.LogException(ex);
            }
            return res;
        }
		#endregion

        #region EventHandler_SaveBulk
        public WelbeTix EventHandler_SaveBulk(ref SaveOptionsArgs sea)
        {
            WelbeTix wdr = WelbeTix.DD_OK;
            try
            {
                switch (sea.bst)
                {
                    case BulkSaveType.SaveThisBulkToCurrentFolder:
                        {
                            string trueFolder;
                            options.GetPath_FolderOptions(out trueFolder);
                            if (trueFolder.EndsWith("\\[Default Bulk Options Set]")
                                || trueFolder.EndsWith("\\[Last Deployed Bulk Options Set]"))
                            {
                                // cannot save this bulk to this special "Default" or "Last" folders, so use Save As instead
                                wdr = Event_BulkOptions_SaveThisBulkAs(ref sea);
                            }
                            else
                            {
                                wdr = options.SetOptions(ref sea.ob_do);
                            }                            
                        }
                        break;
                    case BulkSaveType.SaveBulkAs:
                        {
                            Event_BulkOptions_SaveThisBulkAs(ref sea);
                        }
                        break;
                    case BulkSaveType.SaveAsLastOptionUsedInADeployment:       
                        {                                                        
                            options.SetOptions_Special(ref sea.ob_do,
                                EventLogger.CombinePath(AppEnvironment.WmcBulkOptionsFolder, "[Last Deployed Bulk Options Set]"), "[Last Deployed Bulk Options Set]");
                        }
                        break;
                    case BulkSaveType.Unspecified:
                        throw (new WDException("No bulk save type"));
                    default:
                        throw (new WDException("Unsupported bulk save type"));
                }
                if (!string.IsNullOrEmpty(sea.ob_do.bulkSetName))
                {
                    openOptionSetName = sea.ob_do.bulkSetName;
                }
            }
            catch (Exception ex)
            {
                wdr = WelbeTix.DDERR_GENERIC;
                FileLogger.LogException(ex);
            }
            return wdr;
        }

		private WelbeTix Event_BulkOptions_SaveThisBulkAs(ref SaveOptionsArgs sea)
        {
            WelbeTix wdr = WelbeTix.DD_OK;
            try
            {
                string dontUse1;
                string bulkOptionSetName;
                wdr = EventHelp_GetBulkOptionSetName_SaveAs(out dontUse1, out bulkOptionSetName);

                if (wdr == WelbeTix.DD_OK)
                {
                    options.SetPath_FolderOptions(dontUse1);
                    options.SetBulkSetName(bulkOptionSetName);
                    wdr = options.SetOptions(ref sea.ob_do);
                }
                if (wdr == WelbeTix.DD_OK)
                {
                    sea.ob_do.bulkSetName = bulkOptionSetName;
                }
            }
            catch (Exception ex)
            {
                wdr = WelbeTix.DDERR_GENERIC;
                FileLogger.LogException(ex);
            }
            return wdr;
        }
		#endregion

        #region EventHandler_DeleteBulk
        public WelbeTix EventHandler_DeleteBulk()
        {
            WelbeTix res = WelbeTix.DD_OK;
            try
            {
                List<string> toDelete;
                if (EventHelp_GetListOfBulkFoldersToDelete_PromptUser(out toDelete) == WelbeTix.DD_OK)
                {
                    foreach (string s in toDelete)
                    {
                        Directory.Delete(s, true);
                    }
                }                
            }
            catch (Exception ex)
            {
                res = WelbeTix.DDERR_GENERIC;
                FileLogger.LogException(ex);
            }
            return res;
        }
        #endregion

        #region Event Help
        private WelbeTix EventHelp_GetListOfBulkOptionSetsPerPromptForLoad(out string trueFolder)
        {
            WelbeTix res = WelbeTix.DD_OK;
            trueFolder = null;
            try
            {
                if (!string.IsNullOrEmpty(openHint))
                {
                    
                    openOptionSetName = openHint;
                    trueFolder = EventLogger.CombinePath(AppEnvironment.WmcBulkOptionsFolder, openOptionSetName);
                    openHint = null;                    
                }
                else
                {

                    List<string> names;
                    EventLogger.GetSubfolderNames(AppEnvironment.WmcBulkOptionsFolder, out names);
                    names.Insert(0, "[Default Bulk Options Set]");
                    names.Sort();
                    {
                        string s = "Select Bulk Options Set to load";
                        string t = "Load Bulk Options Set";
                        frmGetTextWithDropdown frm = new frmGetTextWithDropdown(t, s, names, false, 254);
                        {
                            if (frm.ShowDialog() == DialogResult.OK)
                            {
                                openOptionSetName = frm.outText;
                                trueFolder = EventLogger.CombinePath(AppEnvironment.WmcBulkOptionsFolder, openOptionSetName);
                            }
                            else
                            {
                                res = WelbeTix.DDERR_GENERIC;
                            }
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                res = WelbeTix.DDERR_GENERIC;
                FileLogger.LogException(ex);
            }            
            return res;
        }

        private WelbeTix EventHelp_GetBulkOptionSetName_SaveAs(out string trueFolder, out string bulkOptionSetName)
        {
            WelbeTix res = WelbeTix.DD_OK;
            trueFolder = null; bulkOptionSetName = null;
            try
            {
                List<string> existingBulks;
                EventLogger.GetSubfolderNames(AppEnvironment.WmcBulkOptionsFolder, out existingBulks);

                if (existingBulks.Contains("[Default Bulk Options Set]"))
                {
                    existingBulks.Remove("[Default Bulk Options Set]");
                    throw (new WDException("The Default bulk options set should not exist on disk and was deleted"));
                }
                if (existingBulks.Contains("[Last Deployed Bulk Options Set]"))
                {
                    // never include "Last" in the save dropdown!!!!
                    existingBulks.Remove("[Last Deployed Bulk Options Set]");
                }
                existingBulks.Sort();
                {
                    string s = "Select Bulk Options Set to Save, or type new name";
                    string t = "Save Bulk Options Set";
                    frmGetTextWithDropdown frm = new frmGetTextWithDropdown(t, s, existingBulks, true, 254);
                    {
                        if (frm.ShowDialog() == DialogResult.OK)
                        {
                            if (frm.outText == "[Default Bulk Options Set]" ||
                                frm.outText == "[Last Deployed Bulk Options Set]")
                            {
                                CMbx.MbxErr("You may not save over this special set name. Please enter a new name");
                                res = WelbeTix.DDERR_GENERIC;
                            }
                            else if (CUIUtils.ValidateInputForFilenameChars(frm.outText) == WelbeTix.DD_OK)
                            {
                                trueFolder = EventLogger.CombinePath(AppEnvironment.WmcBulkOptionsFolder, frm.outText);
                                bulkOptionSetName = frm.outText;
                            }
                            else
                            {
                                CMbx.MbxErr("Invalid filename entered");
                                res = WelbeTix.DDERR_GENERIC;
                            }
                        }
                        else
                        {
                            res = WelbeTix.DDERR_GENERIC;
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                res = WelbeTix.DDERR_GENERIC;
                FileLogger.LogException(ex);
            }
            return res;
        }

        private WelbeTix EventHelp_GetListOfBulkFoldersToDelete_PromptUser(out List<string> toDelete)
        {
            WelbeTix res = WelbeTix.DD_OK;
            toDelete = null;
            try
            {
                toDelete = new List<string>();

                List<string> existingBulks;
                if (EventLogger.GetSubfolderNames(AppEnvironment.WmcBulkOptionsFolder, out existingBulks) != WelbeTix.DD_OK)
                {
                    CMbx.MbxErr("No Bulk Options Sets to delete");
                    res = WelbeTix.DDERR_GENERIC;
                }
                else
                {
                    frmSettings.StartArgs args = new frmSettings.StartArgs();
                    args.validationType = ValidationTypeSettings.None;
                    args.accountName = null;
                    args.title = "Select Bulk Options Set to Delete";
                    args.machineName = Environment.MachineName;
                    args.about = "Select Bulk Options Set to Delete";
                    args.dgType = WDDataGridType.Bool;
                    args.settings = new CSettings();

                    if (existingBulks.Contains("[Last Deployed Bulk Options Set]"))
                    {
                        existingBulks.Remove("[Last Deployed Bulk Options Set]");
                    }
                    if (existingBulks.Count == 0) // no bulks to delete, return without dlg
                    {
                        CMbx.MbxErr("No Bulk Options Sets to delete");
                    }
                    else
                    {
                        existingBulks.Sort();

                        CPair pr;
                        foreach (string s in existingBulks)
                        {
                            pr = new CPair();
                            pr.valueIsBoolString = true;
                            pr.k = s;
                            pr.v = bool.FalseString;
                            args.settings.pairs.Add(pr);
                        }
                        {
                            frmSettings setF = new frmSettings(args, false);
                            {
                                if (setF.ShowDialog() == DialogResult.OK)
                                {
                                    foreach (CPair p in args.settings.pairs)
                                    {
                                        if (p.v == bool.TrueString)
                                        {
                                            toDelete.Add(EventLogger.CombinePath(AppEnvironment.WmcBulkOptionsFolder, p.k));
                                        }
                                    }
                                    if (toDelete.Count > 0)
                                    {
                                        if (CMbx.MbxOC("Confirm delete of " + toDelete.Count.ToString() + " Bulk Options Sets from Disk? (The currently-loaded data will remain in memory)") != DialogResult.OK)
                                        {
                                            res = WelbeTix.DDERR_GENERIC;
                                        }
                                    }
                                    else
                                    {
                                        res = WelbeTix.DDERR_GENERIC;
                                    }
                                }
                                else
                                {
                                    res = WelbeTix.DDERR_GENERIC;
                                }
                            }
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                res = WelbeTix.DDERR_GENERIC;
                FileLogger.LogException(ex);
            }
            return res;
        }
        #endregion

        #region EventHandler_OptionsFormCommand
	    public WelbeTix EventHandler_OptionsFormCommand(ref CCommand command)
	    {
	        WelbeTix res = WelbeTix.DD_OK;
	        try
	        {
                throw (new WDException("Invalid call to command event, not implemented"));
	        }
	        catch(Exception ex)
	        {
                res = WelbeTix.DDERR_GENERIC;
                FileLogger.LogException(ex);
	        }
	        return res;
	    }
        #endregion            

        #region EventHandler_FormReallyClosing
        public WelbeTix EventHandler_FormReallyClosing(EventArgsOptionsClosing eaoc)
        {
            WelbeTix res = WelbeTix.DD_OK;
            try
            {
                if (Event_BulkWrapperClosing == null)
                {
                	throw(new WDException("Event not subscribed in bulk options wrapper"));
                }                                
                Event_BulkWrapperClosing(eaoc);
            }
            catch (Exception ex)
            {
                res = WelbeTix.DDERR_GENERIC;
                FileLogger.LogException(ex);
            }
            return res;
        }		
        #endregion		
	}
}
