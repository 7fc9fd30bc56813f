using System;
using System.Security.Principal;

[Serializable]
public class CUserProfile {
  public SecurityIdentifier SID;
  public String profileImagePath;        // "%SystemDrive%\Users\<user>"
  public bool isRoaming;                 //false
  public uint refCount;                  //1 / 0
  public String accountName;
  public CSpecialFoldersUser specialFolders;  // appdata, desktop, my doc, my pictures, my music, my video, favorites, downloads, onedrive

  public CUserProfile() {
    // Created here so that specialFolders is never null on a new instance.
    specialFolders = new CSpecialFoldersUser();
  }
}
