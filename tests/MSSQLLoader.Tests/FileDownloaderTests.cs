/*
 * Runs FileDownloader against a local HttpListener that serves one mebibyte of seeded random bytes
 * and checks the progress events, the file written, stopping in mid-transfer and a failed request.
 * Each test first calls Serve with the status to answer and then StartDownload.
 * ProgressChangedData is static, so the handler is attached in the constructor and detached in
 * Dispose, and it keeps only events from this test's downloader. Dispose also releases any held
 * response before the listener is closed and the temporary folder is deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MSSQLLoader;
using Xunit;

namespace MSSQLLoaderTests
{
    public class FileDownloaderTests : IDisposable
    {
        /// <summary>
        /// 1 &lt;&lt; 20 is 1,048,576 bytes, which is why the last event is expected to report a
        /// TotalMB of 1.0.
        /// </summary>
        private readonly byte[] m_Data = new byte[1 << 20];
        private readonly string m_Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "downloader-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly List<MSSQLLoaderProgressChangedEventArgs> m_Events = new List<MSSQLLoaderProgressChangedEventArgs>();
        /// <summary>
        /// Set by the first event with a percentage above zero, which shows that bytes have
        /// arrived; m_Release lets a held response send the rest of its body.
        /// </summary>
        private readonly ManualResetEvent m_Progress = new ManualResetEvent(false);
        private readonly ManualResetEvent m_Release = new ManualResetEvent(false);
        private FileDownloader m_Downloader;
        private string m_Url;

        public FileDownloaderTests()
        {
            // A fixed seed gives the same bytes on every run.
            new Random(7).NextBytes(m_Data);
            FileDownloader.ProgressChangedData += Progress;
        }

        // Serves m_Data; with pHold the body stops after 64 KB until m_Release is set.
        private void Serve(int pStatus, bool pHold = false)
        {
            // Binding port 0 lets the system choose a free port, whose number goes into the
            // prefix; the TcpListener is stopped so that HttpListener can take that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            m_Url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            m_Listener.Prefixes.Add(m_Url);
            m_Listener.Start();
            // A background thread does not keep the test process alive. Once Dispose closes the
            // listener, GetContext throws and the outer catch ends the loop.
            new Thread(delegate ()
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = m_Listener.GetContext();
                        // Each request runs on a pool thread, so a response held at WaitOne does
                        // not stop the loop from accepting further requests.
                        ThreadPool.QueueUserWorkItem(delegate
                        {
                            try
                            {
                                context.Response.StatusCode = pStatus;
                                // The length is sent for every method, so a HEAD request gets the
                                // size without a body, while 404 answers carry no body at all.
                                context.Response.ContentLength64 = pStatus == 200 ? m_Data.Length : 0;
                                if (pStatus == 200 && context.Request.HttpMethod == "GET")
                                {
                                    // The first 65,536 bytes are flushed before any hold, so the
                                    // client gets data and can report progress above zero while
                                    // the rest is held back.
                                    context.Response.OutputStream.Write(m_Data, 0, 65536);
                                    context.Response.OutputStream.Flush();
                                    if (pHold)
                                        m_Release.WaitOne();
                                    context.Response.OutputStream.Write(m_Data, 65536, m_Data.Length - 65536);
                                }
                                context.Response.Close();
                            }
                            catch (Exception) { }
                        });
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        private void Progress(object pSender, MSSQLLoaderProgressChangedEventArgs pArgs)
        {
            // Another FileDownloader raising the static event, for example one from a test still
            // running, must not affect this test's list.
            if (pSender != m_Downloader)
                return;
            lock (m_Events)
                m_Events.Add(pArgs);
            if (pArgs.ProgressPercentage > 0)
                m_Progress.Set();
        }

        private string StartDownload()
        {
            m_Downloader = new FileDownloader(true);
            m_Downloader.Files = new List<MSSQLLoader.FileInfo> { new MSSQLLoader.FileInfo(m_Url + "MSSQLInstaller.exe", "MSSQLInstaller.exe") };
            m_Downloader.LocalDirectory = m_Folder;
            // Without a synchronization context the events come in order from the download thread.
            SynchronizationContext.SetSynchronizationContext(null);
            m_Downloader.Start();
            return Path.Combine(m_Folder, "MSSQLInstaller.exe");
        }

        [Fact]
        public void Download_ReportsProgressUpTo100()
        {
            Serve(200);
            string file = StartDownload();
            m_Downloader.WaitForFinished();
            // Waits up to 10 seconds for a 100 percent event rather than assuming it has arrived
            // when WaitForFinished returns.
            Assert.True(SpinWait.SpinUntil(() => { lock (m_Events) return m_Events.Any(e => e.ProgressPercentage == 100); }, 10000));
            Assert.Equal(m_Data, File.ReadAllBytes(file));
            lock (m_Events)
            {
                Assert.All(m_Events, e => Assert.Equal(MSSQLLoaderState.Downloading, e.State));
                // The list is equal to its own sorted copy only if the percentages never go down
                // from one event to the next.
                Assert.Equal(m_Events.Select(e => e.ProgressPercentage).OrderBy(p => p), m_Events.Select(e => e.ProgressPercentage));
                Assert.Equal(100, m_Events.Last().ProgressPercentage);
                Assert.Equal(1.0, m_Events.Last().TotalMB);
            }
        }

        [Fact]
        public void StopTrue_WhileWaitingForData_DeletesTheFile()
        {
            Serve(200, true);
            string file = StartDownload();
            // Once progress is above zero, the server is holding the body after 64 KB, so the
            // download is certain to be in mid-transfer when Stop is called.
            Assert.True(m_Progress.WaitOne(10000));
            Assert.True(m_Downloader.CanStop);
            m_Downloader.Stop(true);
            Assert.False(File.Exists(file));
            Assert.False(m_Downloader.CanStop);
        }

        [Fact]
        public void FailedDownload_WaitForFinishedThrows()
        {
            // A 404 with no body must surface as a WebException from WaitForFinished and must
            // leave no file behind.
            Serve(404);
            string file = StartDownload();
            Assert.Throws<WebException>(() => m_Downloader.WaitForFinished());
            Assert.False(File.Exists(file));
        }

        public void Dispose()
        {
            FileDownloader.ProgressChangedData -= Progress;
            // Set before Close so that a handler held at WaitOne can go on; its write to the
            // closed connection then fails inside its own catch.
            m_Release.Set();
            m_Listener.Close();
            Directory.Delete(m_Folder, true);
        }
    }
}
