/*
 * Serializable record of one directory: name, full path, whether it has children.
 */
using System;

[Serializable]
public class CDirectory {
  public String name;
  public String fullPath;
  public bool hasChildren;
}
