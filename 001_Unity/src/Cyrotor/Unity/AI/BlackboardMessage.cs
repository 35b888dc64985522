using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

namespace Cyrotor.Unity.AI
{
    /// <summary>
    /// A message posted on a <see cref="Blackboard{TLayerID, TMessage}"/>, in one of its layers.
    /// The blackboard gives it its ID (never 0) when it is added. TimeOut is the number of ticks
    /// the message outlives: each tick of the blackboard lowers a positive TimeOut by one and
    /// removes a message whose TimeOut is 0; a negative TimeOut never expires.
    /// </summary>
    public class BlackboardMessage<TLayerID> : IXmlSerializable
    {
        public BlackboardMessage(TLayerID layerID, int timeOut)
        {
            this.LayerID = layerID;
            this.TimeOut = timeOut;
        }

        public ulong ID { get; set; }

        public TLayerID LayerID { get; set; }

        public int TimeOut { get; set; }

        /// <summary>
        /// Reads the attributes of the message and enters its element, so that a subclass reads
        /// its own elements after the call.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            this.ID = reader.GetAttribute<ulong>("ID");
            this.LayerID = reader.GetAttribute<TLayerID>("LayerID");
            this.TimeOut = reader.GetAttribute<int>("TimeOut");
            reader.ReadStartElement();
        }

        /// <summary>
        /// Writes the attributes of the message only, so that a subclass can still write
        /// attributes after the call.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("AssemblyQualifiedName", this.GetType().AssemblyQualifiedName);
            writer.WriteAttributeString<ulong>("ID", this.ID);
            writer.WriteAttributeString<TLayerID>("LayerID", this.LayerID);
            writer.WriteAttributeString<int>("TimeOut", this.TimeOut);
        }
    }
}
