/*
 * Chooses what to download for the setup and where to put it. It reads the culture's language and
 * the process bitness, then picks one of four fixed setup URLs unless the DownloadUrl app setting
 * overrides them. Downloads go to the user's temp folder. It also runs netsh.exe, hidden, with a
 * given argument string. All members are static and keep no state, so they can be called in any
 * order.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Globalization;

namespace MSSQLLoader
{
  /// <summary>
  /// class for controlling the system/machine
  /// </summary>
  class ControlSystem
  {
    /// <summary>
    /// read-only string with the download url for the sql server express 32 bit with language de 
    /// </summary>
    private const String cDownload32De = "https://download.microsoft.com/download/5/D/A/5DA8666F-8635-42CF-BDB8-CE0E6D03C310/DEU/x86/SQLEXPR_x86_DEU.exe";

    /// <summary>
    /// read-only string with the download url for the sql server express 32 bit with language en 
    /// </summary>
    private const String cDownload32En = "https://download.microsoft.com/download/8/D/D/8DD7BDBA-CEF7-4D8E-8C16-D9F69527F909/ENU/x86/SQLEXPR_x86_ENU.exe";

    /// <summary>
    /// read-only string with the download url for the sql server express 64 bit with language de 
    /// </summary>
    private const String cDownload64De = "https://download.microsoft.com/download/5/D/A/5DA8666F-8635-42CF-BDB8-CE0E6D03C310/DEU/x64/SQLEXPR_x64_DEU.exe";

    /// <summary>
    /// read-only string with the download url for the sql server express 64 bit with language en 
    /// </summary>
    private const String cDownload64En = "https://download.microsoft.com/download/8/D/D/8DD7BDBA-CEF7-4D8E-8C16-D9F69527F909/ENU/x64/SQLEXPR_x64_ENU.exe";
 
    /// <summary>
    /// gets if the system type ist 64
    /// </summary>
    public static Boolean GetSystemTypeIs64 
    {
      get 
      {
        // IntPtr.Size reflects the running process, not the operating system, so a 32-bit process
        // on 64-bit Windows gets 4 here and is sent the 32-bit download.
        return IntPtr.Size == 8;
      }
    }

    /// <summary>
    /// gets the active language of the system
    /// </summary>
    /// <returns></returns>
    public static SQLLanguages GetRegion()
    {
      // Only the two-letter language is compared. "de-AT" and "de-CH" both give DE, while every
      // other language, for example "fr-FR", falls back to EN.
      CultureInfo actualCul = new CultureInfo(Thread.CurrentThread.CurrentCulture.Name);
      return actualCul.TwoLetterISOLanguageName.Equals("de", StringComparison.CurrentCultureIgnoreCase) ?
        SQLLanguages.DE : SQLLanguages.EN;
    }

    /// <summary>
    /// gets the string pathname to the instalation targed directory
    /// </summary>
    /// <returns></returns>
    public static String GetTargetDirectory()
    {
      // The temp folder is both the download target and the place DoProcess checks for an existing
      // installer, so the two must stay the same.
      return Path.GetTempPath();
    }

    /// <summary>
    /// gets the download for sql server express; the appSetting DownloadUrl when it is not empty
    /// </summary>
    /// <returns></returns>
    public static String GetDownloadURL()
    {
      // A non-empty setting wins over region and bitness. A missing key yields null, and the
      // built-in choice applies.
      String url = ConfigurationManager.AppSettings["DownloadUrl"];
      if (!String.IsNullOrEmpty(url))
        return url;
      // Example: culture de-DE in a 64-bit process gives cDownload64De. GetRegion only returns DE
      // or EN, so the default branch leaves url as it came from the setting.
      switch (GetRegion())
      {
        case SQLLanguages.DE:
          url = GetSystemTypeIs64 ?
            cDownload64De : cDownload32De;
          break;
        case SQLLanguages.EN:
          url = GetSystemTypeIs64 ?
            cDownload64En : cDownload32En;
          break;
        default:
          break;
      }
      return url;
    }

    /// <summary>
    /// executes the needed process over netsh.exe
    /// </summary>
    /// <param name="pArgument">sting with the parameters of the process</param>
    public static void PerformNetShell(String pArgument)
    {
      // The wait is capped at 30 seconds. Close then releases the handle whether or not netsh has
      // finished, and the exit code is never checked.
      Process process = new Process();

      process.StartInfo.FileName = "netsh.exe";
      process.StartInfo.Arguments = pArgument;
      process.StartInfo.UseShellExecute = false;
      process.StartInfo.CreateNoWindow = true;
      process.StartInfo.RedirectStandardOutput = true;
      process.Start();
      process.WaitForExit(30000);
      process.Close();
    }
  }
}
