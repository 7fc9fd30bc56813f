/*
 * Decides whether one account may both write a path and delete it, returning WelbeTix.OK or a
 * failure code. TryCreate is the only way to build an instance: it records the SID and picks one
 * of three modes, which are local system, the account this process runs as on Unix, or a group
 * list resolved for the account. CheckPathAccess then grants outright, asks the host through libc
 * access, or reads the path's ACL. On request it walks up parent folders until an ACL can be read,
 * then hands the rules to EvaluateRules, which merges explicit and inherited Allow and Deny
 * entries.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

#endregion


public class FileAccessChecker {
/// <summary>
/// When true, CheckPathAccess moves to the parent folder each time the path's ACL can't be read, so
/// a file that does not exist yet is judged by its nearest existing folder.
/// </summary>
private bool searchParents ; 
private System.Security.Principal.SecurityIdentifier   userSid ; 
private System.Collections.Generic.List<System.Security.Principal.SecurityIdentifier> groupSids ; 
/// <summary>
/// Holds the same SIDs as groupSids, filled once in TryCreate; it stays null for local system, for
/// the process user, and when group lookup fails.
/// </summary>
private System.Security.Principal.IdentityReferenceCollection   groupReferences ; 
private bool            isLocalSystem ; 
private bool            isProcessUser ; 
/// <summary>
/// Returns 0 when the calling process has the requested access mode on the path.
/// </summary>
[System.Runtime.InteropServices.DllImport("libc")] private static extern int access ( string path , int mode ) ;
#region Public Methods
// Input For Validation : sid,checkParents
	public static WelbeTix TryCreate( System.Security.Principal.SecurityIdentifier sid,																			bool checkParents,																			out FileAccessChecker  checker )
	{
		// A null SID leaves the out value null; later failures may leave a half-built checker
		// assigned, so the returned code decides whether it is usable.
		checker = null ;
		WelbeTix result = WelbeTix.OK ;
		try
		{
			
			if ( sid == null )
			{
				throw new WDException ( "Null SID provided. Cannot get instance for null SID" );
			} //if null

			checker = new FileAccessChecker ( ) ;
			checker.searchParents = checkParents ;
		
			checker.userSid = sid ;


			// Checks run in order, so a local-system SID never reaches the Unix or group branches.
			if ( sid.IsWellKnown(System.Security.Principal.WellKnownSidType.LocalSystemSid) )
			{
				// Local system has full access, skip the rest of the calculations
				checker.isLocalSystem = true ;
			}
			// Mono lists no groups and reads no ACL; for the account this program runs as, the
			// host answers in CheckPathAccess instead.
			else if ( Environment.OSVersion.Platform == PlatformID.Unix && sid.Equals ( AccountLookup.GetUserSid ( WindowsIdentity.GetCurrent ( ) ) ) )
			{
				checker.isProcessUser = true ;
			}
			else
			{ 
				// A non-OK result here is passed back as it is, but checker stays assigned with
				// groupReferences null; EvaluateRules would then throw on groupReferences.Count
				// and report Fail.
				result = AccountResolver.GetUserGroups ( sid ,																		out  checker.groupSids  ,																		WDLogLevel.Error ) ;

				if ( result == WelbeTix.OK )
				{
					checker.groupReferences = new System.Security.Principal.IdentityReferenceCollection ( ) ;
				
					foreach ( System.Security.Principal.SecurityIdentifier item in checker.groupSids )
					{
						checker.groupReferences.Add ( item ) ;
					} //for each item
				}
			} //else 

		}
		catch ( System.Exception e )
		{
			// Covers the null-SID throw and any exception from lookup, so the caller gets one code
			// for every unexpected error.
			result = WelbeTix.Fail_AccessCheckUnavailable ;
			FileLogger.LogException( e );
		}

		return result ;
	}
// Input For Validation : path
	public WelbeTix CheckPathAccess( string path )
	{
		// Starting at Fail lets the loop run; a null or empty path skips it and the method returns
		// Fail without evaluating any rules.
		WelbeTix result = WelbeTix.Fail ;
		try
		{

			if ( isLocalSystem )
			{
				result = WelbeTix.OK ; 
				//All powerful system local system can do anything
			} 
			else if ( isProcessUser )
			{
				// May write the path (W_OK) and remove it from its folder (W_OK | X_OK); backslashes
				// are separators, as MONO_IOMAP reads them.
				path = path.Replace ( '\\' , '/' ) ;
				// Both tests must return 0, so access to the file plus write and search on its
				// folder are all needed for OK.
				result = access ( path , 2 ) == 0 && access ( System.IO.Path.GetDirectoryName ( path ) , 3 ) == 0 ? WelbeTix.OK : WelbeTix.Fail ;
			}
			else 
			{
				System.Security.AccessControl.AuthorizationRuleCollection rules  = null ; 

				// Stops at the first readable ACL or when GetDirectoryName yields null or empty at
				// the root. For example, with searchParents a missing C:\a\b\new.txt is retried as
				// C:\a\b.
				while ( result != WelbeTix.OK  &&  !string.IsNullOrEmpty(path) ) 
				{
					System.IO.FileInfo fileInfo  = null ; 

					try 
					{
						fileInfo = new System.IO.FileInfo( path); 
						// Includes both explicit and inherited rules, keyed by SID so they can be
						// compared with userSid and groupReferences.
						rules = fileInfo.GetAccessControl().GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier)); 
 
						result = WelbeTix.OK ; 
						
					} 
					catch ( System.InvalidOperationException ive )
					{
						FileLogger.LogFormatted(WDLogLevel.Diagnostic, "IOE Possibly the last folder in the path is invalid: "   +   path   +   " - " + ive.Message); 
						result = WelbeTix.Fail ; 
						
					} 
					catch ( System.IO.FileNotFoundException fnfe )
					{
						FileLogger.LogFormatted(WDLogLevel.Diagnostic, "FNFE Possibly the last folder in the path is valid, but the file isn't there: "   +   path  +  " - " + fnfe.Message); 
						result = WelbeTix.Fail ; 
						
					} 
					catch ( System.ArgumentException ae )
					{
						FileLogger.LogFormatted(WDLogLevel.Diagnostic, "AE Possibly invalid chars were passed: "   +   path + " - " + ae.Message); 
						result = WelbeTix.Fail; 
						
					} 

					if ( result != WelbeTix.OK ) 
					{ 
						if ( !searchParents )
						{
							// Without parent search, one unreadable path ends the check as Fail.
							break ; // get out of while loop
						} else {
							path = System.IO.Path.GetDirectoryName(path); 
						}
					} 

				} //while

				if ( result == WelbeTix.OK ) 
				{ 
					// The rules may belong to an ancestor folder rather than the path asked about.
					result = this.EvaluateRules( rules ) ; 
				}
			}
			
		} 
		catch ( System.Exception e ) 
		{ 
			// Exceptions not caught inside the loop, such as access-denied errors while reading
			// the ACL, end up here as a plain Fail.
			result = WelbeTix.Fail ; 
			FileLogger.LogFormatted ( WDLogLevel.Error  , "Failed CheckAccess, possible invalid chars in path, lack of Administrator Rights, or other path fault: " + path);
			FileLogger.LogException( e ); 
		}

		return result ;
	}
// Input For Validation : rules
	private WelbeTix EvaluateRules( System.Security.AccessControl.AuthorizationRuleCollection rules )
	{
		// Overwritten by the final decision or by the catch block, so this starting value is never
		// returned.
		WelbeTix result = WelbeTix.OK ;
		try
		{
			bool denyWrite = false ; 
			bool denyDelete = false ; 
			bool allowWrite = false ; 
			bool allowDelete = false ; 

			bool parentDenyWrite = false ; 
			bool parentDenyDelete = false ; 
			bool parentAllowWrite = false ; 
			bool parentAllowDelete = false ; 

			//Loop through all of the rights to determine if write is allowed.
			for ( int i = 0 ; i < rules.Count ; i++ ) 
			{
				
				// The cast assumes every rule from a file ACL is a FileSystemAccessRule; any other
				// type throws and yields Fail.
				System.Security.AccessControl.FileSystemAccessRule rule = (System.Security.AccessControl.FileSystemAccessRule)rules[i]; 

				// check if the sid matches our individual user securityID
				if ( this.userSid.Equals ( rule.IdentityReference ) )
				{
					if ( rule.IsInherited) 
					{
						if ( System.Security.AccessControl.AccessControlType.Deny.Equals ( rule.AccessControlType ) ) 
						{
							//Denied items *always* overwrite allowed items
							if ( HasRights( System.Security.AccessControl.FileSystemRights.Write , rule )) 
							{
								parentDenyWrite = true;
							}

							if ( HasRights( System.Security.AccessControl.FileSystemRights.Delete , rule )) 
							{
								parentDenyDelete = true;
							}
						} 
						else if (System.Security.AccessControl.AccessControlType.Allow.Equals( rule.AccessControlType  ) )
						{
							if ( HasRights( System.Security.AccessControl.FileSystemRights.Write , rule ))
							{
								parentAllowWrite = true;
							}

							if ( HasRights( System.Security.AccessControl.FileSystemRights.Delete , rule ))
							{
								parentAllowDelete = true;
							}
						} // Allow
					} //parent
					else
					{
						if ( System.Security.AccessControl.AccessControlType.Deny.Equals ( rule.AccessControlType ) )
						{
							//Denied items *always* overwrite allowed items
							if ( HasRights( System.Security.AccessControl.FileSystemRights.Write , rule ))
							{
								denyWrite = true;
							}

							if ( HasRights( System.Security.AccessControl.FileSystemRights.Delete , rule ))
							{
								denyDelete = true;
							}
						} // Deny
						else if (System.Security.AccessControl.AccessControlType.Allow.Equals(rule.AccessControlType))
						{
							if ( HasRights( System.Security.AccessControl.FileSystemRights.Write , rule ))
							{
								allowWrite = true;
							}

							if ( HasRights( System.Security.AccessControl.FileSystemRights.Delete , rule ))
							{
								allowDelete = true;
							}
						} // Allow 
					} //Else not Parent
				} //if
			} //for

			//Same sets of for loops for all sids
			for ( int i = 0 ; i < groupReferences.Count ; i++ ) 
			{
				// The group loop sets the same eight flags as the user loop, so a Deny on any
				// group counts as much as one on the user.
				for ( int j = 0 ; j < rules.Count ; j++ ) 
				{
					System.Security.AccessControl.FileSystemAccessRule rule = (System.Security.AccessControl.FileSystemAccessRule)rules[j]; 

					if ( groupReferences [ i ].Equals ( rule.IdentityReference ) ) 
					{
						if (rule.IsInherited) 
						{			
							if ( System.Security.AccessControl.AccessControlType.Deny.Equals ( rule.AccessControlType ) ) 
							{

								if ( HasRights( System.Security.AccessControl.FileSystemRights.Write , rule ))
								{
									parentDenyWrite = true;
								}

								if ( HasRights( System.Security.AccessControl.FileSystemRights.Delete , rule )) 
								{
									parentDenyDelete = true;
								}
							} 
							else if (System.Security.AccessControl.AccessControlType.Allow.Equals( rule.AccessControlType ) ) 
							{

								if ( HasRights( System.Security.AccessControl.FileSystemRights.Write , rule )) 
								{
									parentAllowWrite = true;
								}

								if ( HasRights( System.Security.AccessControl.FileSystemRights.Delete , rule )) 
								{
									parentAllowDelete = true;
								}
							} //else
						} //parent
						else 
						{
							if ( System.Security.AccessControl.AccessControlType.Deny.Equals ( rule.AccessControlType )) 
							{

								if ( HasRights( System.Security.AccessControl.FileSystemRights.Write , rule )) 
								{
									denyWrite = true;
								}

								if ( HasRights( System.Security.AccessControl.FileSystemRights.Delete , rule )) 
								{
									denyDelete = true;
								}
							} //Deny
							else if (System.Security.AccessControl.AccessControlType.Allow.Equals( rule.AccessControlType )) 
							{
								if ( HasRights( System.Security.AccessControl.FileSystemRights.Write , rule )) 
								{
									allowWrite = true;
								}

								if ( HasRights( System.Security.AccessControl.FileSystemRights.Delete , rule )) 
								{
									allowDelete = true;
								}
							} //allow

						} //Not parent
					} //if
				} //for
			} //for

			bool allowed = false ; 

			//Current level deny items *always* overwrite allowed items
			bool currentWrite  = ( denyWrite ? false : allowWrite ) ;
			bool currentDelete = ( denyDelete ? false : allowDelete ) ;

			//Parent level deny items *always* overwrite allowed items
			bool parentWrite  = ( parentDenyWrite ? false : parentAllowWrite ) ;
			bool parentDelete = ( parentDenyDelete ? false : parentAllowDelete ) ;

			//When our level allows both, it decides. Otherwise fall back to the parent level.
			if ( currentWrite && currentDelete ) 
			{
				// Example: an explicit Allow Write on the user and an inherited Allow Write plus
				// Delete from a group give currentWrite true and currentDelete false. The
				// inherited level then passes and the result is OK. An explicit Deny Delete would
				// block that fallback and give Fail.
				allowed = true ; 
			} 
			else if ( parentWrite ) 
			{
				//Parent rights only count when the current level denies nothing.
				if ( parentDelete && ( !denyWrite  && !denyDelete ) ) 
				{
					allowed = true ;
				} 
			}

			result = allowed ? WelbeTix.OK : WelbeTix.Fail ;
		}
		catch ( System.Exception e) 
		{
			result = WelbeTix.Fail ; 
			FileLogger.LogException( e ); 
		}
		return result ;
	}
	private static bool HasRights( System.Security.AccessControl.FileSystemRights rights, System.Security.AccessControl.FileSystemAccessRule rule )
	{
		// All bits of the requested right must be present. FileSystemRights.Write is a combined
		// flag, so a rule granting only WriteData does not count as Write.
		return ( ( rights & rule.FileSystemRights ) == rights ) ; 
	}
#endregion

#region Private Constructors
	/// <summary>
	/// Private, so instances come only from TryCreate with their mode already chosen.
	/// </summary>
	private FileAccessChecker() : base() 
	{
	}
#endregion

} //End of class
