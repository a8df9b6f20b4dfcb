/*
 * Holds one SQL Server instance's server name, instance name, clustering flag and version, all as
 * strings that start empty. Clone copies the four values into a new object. CompareTo orders by
 * ServerName alone, so two instances on the same server compare as equal.
 */
using System;
using MSSQLLoader.Properties;

namespace MSSQLLoader
{
  /// <summary>
  /// class for save server infomations temporär 
  /// </summary>
  [Serializable]
  class SqlServerList : ICloneable, IComparable
  {
    /// <summary>
    /// gets or sets the server name
    /// </summary>
    public String ServerName { get; set; }

    /// <summary>
    /// gets or sets the name of the instanzce
    /// </summary>
    public String InstanceName { get; set; }

    /// <summary>
    /// gets or sets a boolean value if the instance is clastered
    /// </summary>
    public String IsClustered { get; set; }

    /// <summary>
    /// gets or sets the version of the instance
    /// </summary>
    public String Version { get; set; }

    /// <summary>
    /// constructor
    /// </summary>
    public SqlServerList() 
    { 
      ServerName = String.Empty;
      InstanceName = String.Empty;
      IsClustered = String.Empty;
      Version = String.Empty;
    }

    /// <summary>
    /// clones a object 
    /// </summary>
    /// <returns>the clond object</returns>
    public Object Clone()
    {
      try
      {
        // Strings are immutable, so copying their references gives a fully independent clone.
        SqlServerList sqlServerList = new SqlServerList();
        sqlServerList.ServerName = ServerName;
        sqlServerList.InstanceName = InstanceName;
        sqlServerList.IsClustered = IsClustered;
        sqlServerList.Version = Version;
        return sqlServerList;
      }
      catch
      {
        throw new InvalidOperationException(Resources.ObjectDoesNotClone);
      }
    }

    /// <summary>
    /// compares tow objecs
    /// </summary>
    /// <param name="pObj">the Object witch will compared</param>
    /// <returns>zero if they are equal</returns>
    public int CompareTo(Object pObj)
    {
      try
      {
        // Any failure here, including a null or wrong-typed argument, reaches the caller as an
        // InvalidOperationException with the resource message, not as the original exception.
        if (pObj is SqlServerList == false) 
          throw new Exception("obj is not an instance of SqlServerList");
        
        // Ordinal comparison is case-sensitive and ignores culture, so "SRV" sorts before "srv". A
        // null ServerName sorts before any string.
        return String.Compare(ServerName, (pObj as SqlServerList).ServerName, StringComparison.Ordinal);
      }
      catch 
      {
        throw new InvalidOperationException(Resources.ServerListDoesNotCompare);
      }
    }
  }
}
