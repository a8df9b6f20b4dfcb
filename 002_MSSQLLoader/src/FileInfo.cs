/*
 * Pairs a source Path with the local file Name for one download.
 */
using System;

namespace MSSQLLoader
{
  public struct FileInfo
  {
    public String Path;
    public String Name;

    public FileInfo(string path, string name)
    {
      this.Path = path;
      this.Name = name;
    }

  }
}
