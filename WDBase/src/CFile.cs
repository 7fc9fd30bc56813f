using System;

[Serializable]
public class CFile {
  public String name;
  public String fullPath;
  public double bytes; // allow large values, int step over by max migrateDirSizeLimitInMB
  public DateTime lastModified;
}
