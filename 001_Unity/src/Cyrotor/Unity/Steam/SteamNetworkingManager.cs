/*
 * Receives Steam peer-to-peer packets on both the client and the game-server networking interfaces
 * and turns them into typed Message objects. Every tick it drains all waiting packets into one
 * pinned, reusable buffer. It copies each packet out, reads a big-endian two-byte ID from its
 * start and creates the Message class registered for that ID. Client packets raise MessageReceived
 * and game-server packets raise GameServerMessageReceived. A class must be registered before its
 * packets can be decoded, and packets with unregistered IDs are dropped silently.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.InteropServices;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using UnityEngine;

namespace Cyrotor.Unity.Steam
{
    [Diagnostics.TagAttribute("Steam")]
    public class SteamNetworkingManager : Manager, IService, ISteamNetworkingService
    {
        /// <summary>
        /// Starting size in bytes of the receive buffer, which only grows from here when a larger
        /// packet arrives.
        /// </summary>
        internal const uint ReceiveMessagesDefaultBufferSize = 1024;
        
        /// <summary>
        /// Chooses the polling loop: false polls in FixedUpdate and true polls in Update, so
        /// exactly one of them reads packets each tick.
        /// </summary>
        [SerializeField]
        private bool receivedMessagesOnUpdate = false;
        
        /// <summary>
        /// Shared by every read, so ProcessMessage copies each packet out before the next read
        /// overwrites it.
        /// </summary>
        private byte[] receiveMessagesBuffer;
        /// <summary>
        /// Keeps receiveMessagesBuffer at a fixed address while native code writes into it. It must
        /// be freed and reallocated whenever the buffer is replaced.
        /// </summary>
        private GCHandle receiveMessagesBufferHandle;
        private SteamID steamIDRemote;
        private Dictionary<int, Type> registeredMessageClassesByMessageIDs = new Dictionary<int, Type>();

        public SteamNetworkingManager()
        {
            this.receiveMessagesBuffer = new byte[SteamNetworkingManager.ReceiveMessagesDefaultBufferSize];
            this.receiveMessagesBufferHandle = GCHandle.Alloc(this.receiveMessagesBuffer, GCHandleType.Pinned);
        }

        public event EventHandler<SteamNetworkingMessageReceivedEventArgs> MessageReceived;

        public event EventHandler<SteamNetworkingMessageReceivedEventArgs> GameServerMessageReceived;

        protected ISteamService SteamService { get; private set; }
        
        protected ISteamServerService SteamServerService { get; private set; }

        protected SteamNetworking SteamNetworking { get; private set; }
        
        protected SteamNetworking SteamGameServerNetworking { get; private set; }

        /// <summary>
        /// Coroutine that waits for the base bindings, ISteamService and ISteamServerService, then
        /// caches both networking interfaces. It registers itself as ISteamNetworkingService only
        /// as the final step.
        /// </summary>
        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            
            this.SetLastError(0, "Waiting for service dependencies...");
            
            yield return this.BindService<ISteamService>(service =>
                                                         {
                                                             this.SteamService = service;
                                                         });
            
            yield return this.BindService<ISteamServerService>(service =>
                                                               {
                                                                   this.SteamServerService = service;
                                                               });

            this.SteamNetworking = SteamAPI.SteamNetworking;
            this.SteamGameServerNetworking = SteamAPI.SteamGameServerNetworking;

            Services.AddService<ISteamNetworkingService>(this);
        }

        /// <summary>
        /// The new() constraint guarantees the parameterless constructor that the private overload
        /// uses to create an instance and read its ID.
        /// </summary>
        public void RegisterMessageClass<T>() where T : Message, new()
        {
            this.RegisterMessageClass(typeof(T));
        }

        public void UnregisterMessageClass<T>() where T : Message, new()
        {
            this.UnregisterMessageClass(typeof(T));
        }

        protected virtual void FixedUpdate()
        {
            if (!this.receivedMessagesOnUpdate)
            {
                this.UpdateReceivedMessages();
            }
        }

        protected virtual void Update()
        {
            if (this.receivedMessagesOnUpdate)
            {
                this.UpdateReceivedMessages();
            }
        }

        protected virtual void OnDestroy()
        {
            this.receiveMessagesBufferHandle.Free();
        }
        
        /// <summary>
        /// Drops packets whose length is below two bytes or beyond the buffer, because
        /// TranslateMessage reads a two-byte ID. Otherwise the given event is raised only when the
        /// ID is registered and someone is subscribed.
        /// </summary>
        private void ProcessMessage(ref byte[] bytes, uint length, SteamID steamIDRemote, EventHandler<SteamNetworkingMessageReceivedEventArgs> callback)
        {
			if (length < 2 || bytes == null || length > (uint)bytes.Length)
			{
                return;
            }

            // Trims the buffer's spare tail and detaches the message from the shared buffer. For
            // example, a 10-byte packet read into the 1024-byte buffer becomes a 10-byte array.
            byte[] packet = new byte[length];
            Buffer.BlockCopy(bytes, 0, packet, 0, (int)length);

            Message message;

            if (this.TranslateMessage(ref packet, out message) && callback != null)
            {
                callback(this, new SteamNetworkingMessageReceivedEventArgs(message, steamIDRemote));
            }
        }

        /// <summary>
        /// The client interface comes from the cached property. The game-server interface is read
        /// from SteamAPI on each call and polled only while a game server exists.
        /// </summary>
        private void UpdateReceivedMessages()
        {
            if (this.SteamNetworking != null)
            {
                this.ReceiveMessages(this.SteamNetworking, this.MessageReceived);
            }

            if (SteamAPI.SteamGameServer != null && SteamAPI.SteamGameServerNetworking != null)
            {
                this.ReceiveMessages(SteamAPI.SteamGameServerNetworking, this.GameServerMessageReceived);
            }
        }

        /// <summary>
        /// IsP2PPacketAvailable writes the next packet's size into length. If that size exceeds the
        /// buffer, the old pin is freed and a buffer of exactly that size is allocated and pinned.
        /// So a 3000-byte packet grows the 1024-byte buffer to 3000 bytes, where it stays. The loop
        /// stops early if a read fails.
        /// </summary>
        private void ReceiveMessages(SteamNetworking steamNetworking, EventHandler<SteamNetworkingMessageReceivedEventArgs> callback)
        {
            {
                uint length = (uint)this.receiveMessagesBuffer.Length;
                
                while (steamNetworking.IsP2PPacketAvailable(ref length))
                {
                    if (this.receiveMessagesBuffer.Length < length)
                    {
                        this.receiveMessagesBufferHandle.Free();
                        this.receiveMessagesBuffer = new byte[length];
                        this.receiveMessagesBufferHandle = GCHandle.Alloc(this.receiveMessagesBuffer, GCHandleType.Pinned);
                    }

                    // On success, length is overwritten with the bytes actually read, and
                    // ProcessMessage uses that instead of the buffer size.
                    if (!steamNetworking.ReadP2PPacket(ref this.receiveMessagesBufferHandle, (uint)this.receiveMessagesBuffer.Length, out length, out this.steamIDRemote))
                    {
                        break;
                    }
                    
                    this.ProcessMessage(ref this.receiveMessagesBuffer, length, this.steamIDRemote, callback);
                }
            }
        }
        
        /// <summary>
        /// Creates an instance to learn the class's ID. Types that are not Message subclasses are
        /// ignored, and registering the same class again for its ID changes nothing. An ID of zero,
        /// or one already held by another class, is rejected. Only the null check reaches the
        /// caller; the ArgumentExceptions below are caught by this method's own handler and just
        /// logged.
        /// </summary>
        private void RegisterMessageClass(Type messageClass)
        {
            if (messageClass == null)
            {
                throw new ArgumentNullException();
            }

            try
            {
                if (messageClass.IsSubclassOf(typeof(Message)))
                {
                    var message = Activator.CreateInstance(messageClass) as Message;
                    
                    if (message != null)
                    {
                        if (message.ID == 0)
                        {
                            throw new ArgumentException("Cannot register a message class when the message id is left at zero.");
                        }
                        
                        if (this.registeredMessageClassesByMessageIDs.ContainsKey(message.ID))
                        {
                            if (!Equals(this.registeredMessageClassesByMessageIDs[message.ID], messageClass))
                            {
                                throw new ArgumentException(string.Format("Cannot register a message class when a different message class ('{0}') is already registered for the same message id ({1}).", this.registeredMessageClassesByMessageIDs[message.ID].ToString(), message.ID));
                            }
                        }
                        else
                        {
                            this.registeredMessageClassesByMessageIDs.Add(message.ID, messageClass);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Diagnostics.LogError("Exception caught: {0}", e.Message);
            }
        }
                
        /// <summary>
        /// Reads the first two bytes as a big-endian 16-bit ID, so bytes 0x00 0x05 give 5 on any
        /// host. Unpack receives the whole packet, ID included. An unregistered ID yields false and
        /// a null message.
        /// </summary>
        private bool TranslateMessage(ref byte[] bytes, out Message message)
        {
            var id = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(bytes, 0));

            Type messageClass;

            if (this.registeredMessageClassesByMessageIDs.TryGetValue(id, out messageClass))
            {
                message = Activator.CreateInstance(messageClass) as Message;

                if (message != null)
                {
                    message.Unpack(bytes);
                    return true;
                }
            }

            message = null;

            return false;
        }

        /// <summary>
        /// Removes whatever class is registered under the instance's ID, which need not be
        /// messageClass itself; an ID that is not registered is left untouched. Unlike
        /// registration, exceptions from creating the instance reach the caller.
        /// </summary>
        private void UnregisterMessageClass(Type messageClass)
        {
            if (messageClass == null)
            {
                throw new ArgumentNullException();
            }

            var instance = Activator.CreateInstance(messageClass) as Message;

            if (instance != null)
            {
                this.registeredMessageClassesByMessageIDs.Remove(instance.ID);
            }
        }
    }
}
