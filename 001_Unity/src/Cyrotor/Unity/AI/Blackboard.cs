using System;
using System.Collections.Generic;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

namespace Cyrotor.Unity.AI
{
    /// <summary>
    /// Messages shared by the AI layers, by ID and by layer. A cancelled message stays readable
    /// until the next tick, which removes it along with the messages whose time is out.
    /// </summary>
    public class Blackboard<TLayerID, TMessage> : IXmlSerializable where TMessage : BlackboardMessage<TLayerID>
    {
        private readonly List<TMessage> messages = new List<TMessage>();

        private readonly Dictionary<ulong, TMessage> messagesByID = new Dictionary<ulong, TMessage>();

        private readonly List<ulong> cancelledMessageIDs = new List<ulong>();

        private ulong lastMessageID;

        public Blackboard()
        {
        }

        /// <summary>
        /// Posts the message and returns its ID, a new one unless the message already has one that
        /// no other message holds (as a message read back from a save does).
        /// </summary>
        public ulong AddMessage(TMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            TMessage existing;
            if (message.ID != 0UL && this.messagesByID.TryGetValue(message.ID, out existing))
            {
                if (object.ReferenceEquals(existing, message))
                {
                    return message.ID;
                }

                message.ID = 0UL;
            }

            if (message.ID == 0UL)
            {
                message.ID = ++this.lastMessageID;
            }
            else if (message.ID > this.lastMessageID)
            {
                this.lastMessageID = message.ID;
            }

            this.messages.Add(message);
            this.messagesByID.Add(message.ID, message);
            return message.ID;
        }

        /// <summary>
        /// The message of that ID, or null when there is none (anymore).
        /// </summary>
        public TMessage GetMessage(ulong messageID)
        {
            TMessage message;
            this.messagesByID.TryGetValue(messageID, out message);
            return message;
        }

        public bool TryGetMessage<T>(ulong messageID, out T message) where T : class, TMessage
        {
            message = this.GetMessage(messageID) as T;
            return message != null;
        }

        /// <summary>
        /// The messages of the layer that are of type T and match, in the order they were posted.
        /// </summary>
        public IEnumerable<T> GetMessages<T>(TLayerID layerID, Func<T, bool> match = null) where T : class, TMessage
        {
            EqualityComparer<TLayerID> comparer = EqualityComparer<TLayerID>.Default;
            for (int index = 0; index < this.messages.Count; index++)
            {
                T message = this.messages[index] as T;
                if (message != null && comparer.Equals(message.LayerID, layerID) && (match == null || match(message)))
                {
                    yield return message;
                }
            }
        }

        /// <summary>
        /// The first message of the layer that is of type T and matches, or null.
        /// </summary>
        public T FindFirst<T>(TLayerID layerID, Func<T, bool> match) where T : class, TMessage
        {
            foreach (T message in this.GetMessages<T>(layerID, match))
            {
                return message;
            }

            return null;
        }

        /// <summary>
        /// Marks a message of the blackboard for removal at the next tick; false when the message
        /// is not on the blackboard.
        /// </summary>
        public virtual bool CancelMessage(TMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            TMessage existing;
            if (!this.messagesByID.TryGetValue(message.ID, out existing) || !object.ReferenceEquals(existing, message))
            {
                return false;
            }

            if (!this.cancelledMessageIDs.Contains(message.ID))
            {
                this.cancelledMessageIDs.Add(message.ID);
            }

            return true;
        }

        /// <summary>
        /// Removes the cancelled messages and those whose time is out, then counts down the time
        /// of the others.
        /// </summary>
        public void Tick()
        {
            for (int index = this.messages.Count - 1; index >= 0; index--)
            {
                TMessage message = this.messages[index];
                if (message.TimeOut == 0 || this.cancelledMessageIDs.Contains(message.ID))
                {
                    this.messages.RemoveAt(index);
                    this.messagesByID.Remove(message.ID);
                }
                else if (message.TimeOut > 0)
                {
                    message.TimeOut--;
                }
            }

            this.cancelledMessageIDs.Clear();
        }

        public void Clear()
        {
            this.messages.Clear();
            this.messagesByID.Clear();
            this.cancelledMessageIDs.Clear();
        }

        public virtual void ReadXml(XmlReader reader)
        {
            this.Clear();
            this.lastMessageID = reader.GetAttribute<ulong>("LastMessageID");
            int count = reader.GetAttribute<int>("Count");
            reader.ReadStartElement();
            for (int index = 0; index < count; index++)
            {
                string assemblyQualifiedName = reader.GetAttribute("AssemblyQualifiedName");
                Type type = string.IsNullOrEmpty(assemblyQualifiedName) ? null : Type.GetType(assemblyQualifiedName);
                IXmlSerializable message = null;
                if (type != null && typeof(TMessage).IsAssignableFrom(type) && type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    message = Activator.CreateInstance(type, true) as IXmlSerializable;
                }

                if (message == null)
                {
                    // A message that can't be built again is left out of the blackboard.
                    Diagnostics.LogWarning("Blackboard message of type '{0}' can't be read back; it is skipped.", assemblyQualifiedName);
                    reader.Skip();
                    continue;
                }

                reader.ReadElementSerializable(ref message);
                this.AddMessage((TMessage)message);
            }

            reader.ReadEndElement();
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString<ulong>("LastMessageID", this.lastMessageID);
            writer.WriteAttributeString<int>("Count", this.messages.Count);
            for (int index = 0; index < this.messages.Count; index++)
            {
                IXmlSerializable message = this.messages[index];
                writer.WriteElementSerializable(ref message);
            }
        }
    }
}
