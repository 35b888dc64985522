/*
 * Base for server messages; it converts GameServerMessageID to the short identifier that Message
 * expects.
 */
using Cyrotor.Unity.Messaging;


   public class GameServerMessage : Message
   {
      public GameServerMessage(GameServerMessageID id)
         : base((short)id)
      {
      }
   }
