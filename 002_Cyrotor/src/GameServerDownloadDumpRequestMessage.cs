/*
 * Requests a dump identified by turn and tag, serialized as a 16-bit turn followed by the tag
 * string.
 */
using Cyrotor.Unity.Messaging;


   public class GameServerDownloadDumpRequestMessage : GameServerMessage
   {
      public GameServerDownloadDumpRequestMessage()
         : base(GameServerMessageID.DownloadDumpRequest)
      {
      }

      public GameServerDownloadDumpRequestMessage(int turn, string tag)
         : base(GameServerMessageID.DownloadDumpRequest)
      {
         this.Turn = turn;
         this.Tag = tag;
      }

      public int Turn { get; private set; }

      public string Tag { get; private set; }

      protected override void Pack(BinaryWriter writer)
      {
         base.Pack(writer);
         // Turn is narrowed to short, so only values from -32768 to 32767 round-trip; for example,
         // 40000 would read back as -25536.
         writer.Write((short)this.Turn);
         writer.Write(this.Tag);
      }

      protected override void Unpack(BinaryReader reader)
      {
         base.Unpack(reader);
         this.Turn = reader.ReadInt16();
         this.Tag = reader.ReadString();
      }
   }
