/*
 * Names the events and invoker kinds the loader uses, and declares the handler signature for
 * progress notifications, which carry an MSSQLLoaderProgressChangedEventArgs.
 */
namespace MSSQLLoader
{
    public enum Event
    {
        CalculationFileSizesStarted,
        FileSizesCalculationComplete,
        DeletingFilesAfterCancel,
        FileDownloadAttempting,
        FileDownloadStarted,
        FileDownloadStopped,
        FileDownloadSucceeded,
        ProgressChanged,
    }

    public enum InvokeType
    {
        EventRaiser,
        FileDownloadFailedRaiser,
        CalculatingFileNrRaiser,
    }
    public delegate void MSSQLLoaderProgressChangedEventHandler(object pSender, MSSQLLoaderProgressChangedEventArgs pE);
}
