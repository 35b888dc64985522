/*
 * Answers a connection attempt with one boolean that tells whether the connection is pending,
 * written and read right after the base fields.
 */
using Cyrotor.Unity.Messaging;


   public class GameServerInitiateConnectionResponseMessage : GameServerMessage
   {
      /// <summary>
      /// The parameterless form leaves PendingConnection false until Unpack fills it from the
      /// stream.
      /// </summary>
      public GameServerInitiateConnectionResponseMessage()
         : base(GameServerMessageID.InitiateConnectionResponse)
      {
      }

      public GameServerInitiateConnectionResponseMessage(bool pendingConnection)
         : base(GameServerMessageID.InitiateConnectionResponse)
      {
         this.PendingConnection = pendingConnection;
      }

      public bool PendingConnection { get; private set; }

      protected override void Pack(BinaryWriter writer)
      {
         base.Pack(writer);
         writer.Write(this.PendingConnection);
      }

      protected override void Unpack(BinaryReader reader)
      {
         base.Unpack(reader);
         this.PendingConnection = reader.ReadBoolean();
      }
   }
