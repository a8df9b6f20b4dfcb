using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace MSSQLLoader
{
  /// <summary>
  /// downloads the files of Files (Path is the address, Name the local file name) into
  /// LocalDirectory on a background thread
  /// </summary>
  public class FileDownloader
  {
    /// <summary>
    /// size of one read from the response
    /// </summary>
    private const int cBufferSize = 8192;

    /// <summary>
    /// set while not paused; the download thread waits on it
    /// </summary>
    private readonly ManualResetEvent m_NotPaused = new ManualResetEvent(true);

    /// <summary>
    /// saves if the progress is calculated and reported
    /// </summary>
    private readonly Boolean m_SupportsProgress;

    private Thread m_Thread;
    private WebRequest m_Request;
    private SynchronizationContext m_Context;
    private Exception m_Error;
    private volatile Boolean m_StopRequested;
    private Boolean m_Paused;

    /// <summary>
    /// fires on every change of the progress, from the downloader and from the installing steps
    /// </summary>
    public static event MSSQLLoaderProgressChangedEventHandler ProgressChangedData;

    /// <summary>
    /// gets or sets the files to download
    /// </summary>
    public List<FileInfo> Files { get; set; }

    /// <summary>
    /// gets or sets the directory the files are saved in
    /// </summary>
    public String LocalDirectory { get; set; }

    private Boolean IsBusy { get { return m_Thread != null && m_Thread.IsAlive; } }

    public Boolean CanPause { get { return IsBusy && !m_Paused; } }

    public Boolean CanResume { get { return IsBusy && m_Paused; } }

    public Boolean CanStop { get { return IsBusy && !m_Paused; } }

    public FileDownloader() : this(false)
    {
    }

    /// <param name="pSupportsProgress">true: the sizes are calculated first and the progress is reported</param>
    public FileDownloader(Boolean pSupportsProgress)
    {
      m_SupportsProgress = pSupportsProgress;
      Files = new List<FileInfo>();
      LocalDirectory = String.Empty;
    }

    /// <summary>
    /// raises ProgressChangedData on the calling thread
    /// </summary>
    public static void OnProgressChanged(Object pSender, MSSQLLoaderProgressChangedEventArgs pArgs)
    {
      MSSQLLoaderProgressChangedEventHandler handler = ProgressChangedData;
      if (handler != null)
        handler(pSender, pArgs);
    }

    /// <summary>
    /// starts the download in the background; progress is reported on the synchronization
    /// context of the calling thread, if it has one
    /// </summary>
    public void Start()
    {
      if (IsBusy)
        return;
      m_Context = SynchronizationContext.Current;
      m_Error = null;
      m_StopRequested = false;
      m_Paused = false;
      m_NotPaused.Set();
      m_Thread = new Thread(Download);
      m_Thread.IsBackground = true;
      m_Thread.Start();
    }

    /// <summary>
    /// blocks until the download has ended and throws if it failed
    /// </summary>
    public void WaitForFinished()
    {
      if (m_Thread != null)
        m_Thread.Join();
      if (m_Error != null)
        throw new WebException("Download failed: " + m_Error.Message, m_Error);
    }

    public void Pause()
    {
      m_Paused = true;
      m_NotPaused.Reset();
    }

    public void Resume()
    {
      m_Paused = false;
      m_NotPaused.Set();
    }

    /// <summary>
    /// stops the download, also one waiting for data, and waits for it; the unfinished file is
    /// always deleted
    /// </summary>
    /// <param name="pDeleteCompletedFiles">true: the files already downloaded are deleted too</param>
    public void Stop(Boolean pDeleteCompletedFiles)
    {
      m_StopRequested = true;
      Resume();
      if (m_Request != null)
        m_Request.Abort();
      if (m_Thread != null)
        m_Thread.Join();
      if (pDeleteCompletedFiles)
        foreach (FileInfo file in Files)
          File.Delete(Path.Combine(LocalDirectory, file.Name));
    }

    private void Download()
    {
      String current = null;
      try
      {
        long total = m_SupportsProgress ? CalculateTotalSize() : 0;
        long received = 0;
        Stopwatch watch = Stopwatch.StartNew();
        foreach (FileInfo file in Files)
        {
          current = Path.Combine(LocalDirectory, file.Name);
          m_Request = WebRequest.Create(file.Path);
          using (WebResponse response = m_Request.GetResponse())
          using (Stream input = response.GetResponseStream())
          using (FileStream output = new FileStream(current, FileMode.Create, FileAccess.Write))
          {
            byte[] buffer = new byte[cBufferSize];
            int read, lastPercent = -1;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
              output.Write(buffer, 0, read);
              received += read;
              m_NotPaused.WaitOne();
              if (m_StopRequested)
                return;
              int percent = total > 0 ? (int)Math.Min(99, received * 100 / total) : 0;
              if (m_SupportsProgress && percent != lastPercent)
              {
                lastPercent = percent;
                ReportProgress(percent, received, total, watch.Elapsed.TotalSeconds);
              }
            }
          }
          current = null;
        }
        if (m_SupportsProgress)
          ReportProgress(100, received, Math.Max(total, received), watch.Elapsed.TotalSeconds);
      }
      catch (Exception e)
      {
        if (!m_StopRequested)
          m_Error = e;
      }
      finally
      {
        if (current != null)
          File.Delete(current);
      }
    }

    private long CalculateTotalSize()
    {
      long total = 0;
      foreach (FileInfo file in Files)
      {
        WebRequest request = WebRequest.Create(file.Path);
        request.Method = "HEAD";
        using (WebResponse response = request.GetResponse())
          total += Math.Max(0, response.ContentLength);
      }
      return total;
    }

    /// <summary>
    /// reports State Downloading with speed in KB/s and the time left in minutes
    /// </summary>
    private void ReportProgress(int pPercent, long pReceived, long pTotal, double pSeconds)
    {
      double kbPerSecond = pSeconds > 0 ? pReceived / 1024.0 / pSeconds : 0;
      double minutesLeft = kbPerSecond > 0 ? (pTotal - pReceived) / 1024.0 / kbPerSecond / 60 : 0;
      MSSQLLoaderProgressChangedEventArgs args = new MSSQLLoaderProgressChangedEventArgs(MSSQLLoaderState.Downloading,
        pPercent, (int)kbPerSecond, Math.Round(minutesLeft, 2), Math.Round(pReceived / 1048576.0, 2), Math.Round(pTotal / 1048576.0, 2));
      if (m_Context != null)
        m_Context.Post(delegate { OnProgressChanged(this, args); }, null);
      else
        OnProgressChanged(this, args);
    }
  }
}
