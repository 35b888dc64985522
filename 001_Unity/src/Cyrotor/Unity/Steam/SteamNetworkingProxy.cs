/*
 * Sends Message objects to a peer through one SteamNetworking interface and closes sessions with
 * it. Role is a flag chosen by whoever creates the proxy, and RoleAuthority names its true value.
 */
using System;
using System.Runtime.InteropServices;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Messaging;

namespace Cyrotor.Unity.Steam
{
    [Diagnostics.TagAttribute("Steam")]
    public class SteamNetworkingProxy
    {
        public const bool RoleAuthority = true;

        private byte[] bytes;
        private GCHandle handle;
        
        public SteamNetworkingProxy(SteamNetworking steamNetworking, bool role)
        {
            this.Role = role;
            this.SteamNetworking = steamNetworking;
        }

        public bool Role { get; private set; }

        internal SteamNetworking SteamNetworking { get; private set; }
        
        public void CloseP2PSessionWithUser(SteamID steamID)
        {
            this.SteamNetworking.CloseP2PSessionWithUser(steamID);
        }
        
        /// <summary>
        /// Packs the message and pins the bytes so their address stays fixed during the native
        /// send; finally always unpins them. Sends reliably unless another mode is given. Returns
        /// Steam's success flag and asserts when it is false. Throws InvalidOperationException when
        /// no networking interface was supplied.
        /// </summary>
        public bool SendP2PMessage(SteamID steamIDRemote, Message message, SteamNetworking.EP2PSend sendMode = SteamNetworking.EP2PSend.k_EP2PSendReliable)
        {
            if (this.SteamNetworking == null)
            {
                throw new InvalidOperationException("The steam networking is null.");
            }
            
            bool result = false;

            // Resets the handle so each send starts from an empty handle rather than the one freed
            // by the previous send.
            this.handle = default(GCHandle);

            try
            {
                this.bytes = message.Pack();
                this.handle = GCHandle.Alloc(this.bytes, GCHandleType.Pinned);
                result = this.SteamNetworking.SendP2PPacket(steamIDRemote, this.handle.AddrOfPinnedObject(), (uint)this.bytes.Length, sendMode);
                Diagnostics.Assert(result, "[SteamNetworkingProxy] SendP2PMessage failed.");
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                handle.Free();
            }
            
            return result;
        }
    }
}
