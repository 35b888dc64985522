/*
 * Carries a SubmitItemUpdate result together with a published file ID supplied separately.
 * SteamUGCManager fills that ID from its last CreateItem result, not from the message.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
    public class SteamUGCSubmitItemUpdateEventArgs : EventArgs
    {
        public SteamUGCSubmitItemUpdateEventArgs(SubmitItemUpdate message, ulong publishedFileId)
        {
            this.Message = message;
            this.PublishedFileId = publishedFileId;
        }

        public SubmitItemUpdate Message { get; private set; }

        public ulong PublishedFileId { get; private set; }
    }
}
