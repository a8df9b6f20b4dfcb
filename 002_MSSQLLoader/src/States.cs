/*
 * Enumerations for the loader: SQL setup language, progress stages sent with events, result codes
 * that Program returns as exit codes, and the outcome of checking for an installed instance.
 */
namespace MSSQLLoader
{
    public enum SQLLanguages
    {
        /// <summary>
        /// GERMAN
        /// </summary>
        DE = 0,
        /// <summary>
        /// ENGLISH
        /// </summary>
        EN = 1
    }
    public enum MSSQLLoaderState
    {
        NotStarted,
        Downloading,
        Installing,
        Uninstall,
        Firewall,
        CreateUserAndDatabase,
        Fail,
        Done
    }

    public enum FailState
    {
        /// <summary>
        /// Explicit numbers matter because these values are cast to int and returned as the process
        /// exit code.
        /// </summary>
        InstallationComplete = 0,
        DownloadFailed = 1,
        InstalationFailed = 2,
        CreateDatabaseFailed = 3,
        CreateUserFaild = 4,
        WrongParameter = 5,
        UninstalationFailed = 6
    }

    public enum CheckedState
    {
        InstallAll = 0,
        InstallInstace = 1,
        InstallNone = 2,
    }
}
