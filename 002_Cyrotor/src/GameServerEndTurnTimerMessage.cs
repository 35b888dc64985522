/*
 * Announces an end-of-turn timer as two doubles, the end time and then the duration, packed and
 * unpacked in that order after the base fields.
 */
using Cyrotor.Unity.Messaging;


   public class GameServerEndTurnTimerMessage : GameServerMessage
   {
      public GameServerEndTurnTimerMessage()
         : base(GameServerMessageID.EndTurnTimer)
      {
      }

      /// <summary>
      /// Both values are stored as given; no check relates EndTurnTime to Duration.
      /// </summary>
      public GameServerEndTurnTimerMessage(double endTurnTime, double duration)
         : base(GameServerMessageID.EndTurnTimer)
      {
         this.EndTurnTime = endTurnTime;
         this.Duration = duration;
      }

      public double EndTurnTime { get; set; }

      public double Duration { get; set; }

      protected override void Pack(BinaryWriter writer)
      {
         base.Pack(writer);
         writer.Write(this.EndTurnTime);
         writer.Write(this.Duration);
      }

      protected override void Unpack(BinaryReader reader)
      {
         base.Unpack(reader);
         this.EndTurnTime = reader.ReadDouble();
         this.Duration = reader.ReadDouble();
      }
   }
