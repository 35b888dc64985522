/*
 * Event data for one download progress report: which published file, how many bytes have arrived
 * and the expected total.
 */
using System;

public class ItemDownloadProgressEventArgs : EventArgs
{
    public ItemDownloadProgressEventArgs(ulong publishedFileId, ulong bytesDownloaded, ulong bytesTotal)
    {
        this.PublishedFileId = publishedFileId;
        this.BytesDownloaded = bytesDownloaded;
        this.BytesTotal = bytesTotal;
    }

    /// <summary>
    /// The setters are private, so the values only come from the constructor and are not checked
    /// against each other.
    /// </summary>
    public ulong BytesDownloaded { get; private set; }
    public ulong BytesTotal { get; private set; }
    public ulong PublishedFileId { get; private set; }
}
