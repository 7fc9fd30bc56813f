using System;

[Serializable]
public class PathInfo {
  public String fullPath;  // input must be full, this is the fullPath returned for science
  public bool isRooted;    // is absolute path, eg, c:
  public String pathRoot;  // c:\
  public String remainderAboveRoot;  // users\public\etc (in lower case)
  public String dir;       // users\public" // without 'c:' (note it is in lower case) (also without the leading '\')
  public String file;
}
