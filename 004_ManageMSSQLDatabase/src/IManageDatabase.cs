/*
 * Declares the COM-visible contract for managing a SQL Server instance: connecting with either
 * authentication mode, disconnecting, opening or creating a database, creating a login and user,
 * backing up, restoring and reporting progress.
 */
namespace ManageMSSQLDatabase
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("8905D6B2-897A-4DEF-84CC-08E04040313E")]
    public interface IManageDatabase
    {
        bool Backup(string fileNameWithPath, string instanceDatabaseName, bool Incremental);
        bool ConnectWithMSSQLAuthentication(string sqlInstance, string login, string password);
        bool ConnectWithWindowsAuthentication(string sqlInstance);
        void DisconnectFromDatabaseInstance();
        bool CreatingUser(string userName, string password);
        bool EstablishDatabase(string databaseName);
        int ProgressValue { get; set; }
        bool Restore(string fileNameWithPath, string instanceDatabaseName);
    }
}
