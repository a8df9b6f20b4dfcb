/*
 * Carries one progress report from the download: its MSSQLLoaderState and, while running, the
 * percentage, speed, duration and sizes in MB. MSSQLLoader reads only State and reacts to Done and
 * Fail. The three constructors fill no field, State only, or every field, and unset fields keep 0.
 */
using System;

namespace MSSQLLoader
{
  /// <summary>
  /// class for providing data about the event MSSQLLoader.ProgressChangedData
  /// </summary>
  public class MSSQLLoaderProgressChangedEventArgs : EventArgs
  {
    /// <summary>
    /// gets or sets the actual state of the downloading progress
    /// </summary>
    public MSSQLLoaderState State { get; set; }

    /// <summary>
    /// gets or sets the new percentage that indicates the percentage of download already done.
    /// </summary>
    public int ProgressPercentage { get; set; }

    /// <summary>
    /// gets or sets the new download speed in bytes per second
    /// </summary>
    public int Speed { get; set; }

    /// <summary>
    /// gets or sets the duretion of the download progress
    /// </summary>
    public double Duration { get; set; }

    /// <summary>
    /// gets or sets the received bytes (in MB)
    /// </summary>
    public double ReceivedMB { get; set; }

    /// <summary>
    /// gets or sets the total bytes (in MB)
    /// </summary>
    public double TotalMB { get; set; }

    /// <summary>
    /// construttor
    /// </summary>
    public MSSQLLoaderProgressChangedEventArgs() : base()
    {
    }

    /// <summary>
    /// construttor with parameters
    /// </summary>
    /// <param name="pState">the enum with the actual progress state</param>
    public MSSQLLoaderProgressChangedEventArgs(MSSQLLoaderState pState)
      : base()
    {
      // This form suits end reports such as Done or Fail, where the numbers are not needed and
      // stay 0.
      State = pState;
    }

    /// <summary>
    /// construttor with parameters
    /// </summary>
    /// <param name="pState">the enum with the actual progress state</param>
    /// <param name="pProgressPercentage">the percentage witch allready downloaded</param>
    /// <param name="pSpeed">the speed in bytes per second</param>
    /// <param name="pDuration">the duration</param>
    /// <param name="pReceivedMB">the received MB</param>
    /// <param name="pTotalMB">the total MB</param>
    public MSSQLLoaderProgressChangedEventArgs(MSSQLLoaderState pState, int pProgressPercentage, int pSpeed, double pDuration, double pReceivedMB, double pTotalMB)
      : base()
    {
      // Values are stored as given. Nothing checks that ProgressPercentage lies within 0–100 or
      // that ReceivedMB does not exceed TotalMB.
      State = pState;
      ProgressPercentage = pProgressPercentage;
      Speed = pSpeed;
      Duration = pDuration;
      ReceivedMB = pReceivedMB;
      TotalMB = pTotalMB;
    }

  }
}
