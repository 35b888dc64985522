/*
 * Returns a posted order together with its PostOrderResponse result. The order is encoded the same
 * way as a posted order, as the type name followed by the order's own fields. The result follows
 * as a 32-bit int.
 */
using System;
using System.Runtime.Serialization;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Game;


   public class GameServerPostOrderResponseMessage : GameServerMessage
   {
      public GameServerPostOrderResponseMessage()
         : base(GameServerMessageID.PostOrderResponse)
      {
      }

      public GameServerPostOrderResponseMessage(Cyrotor.Unity.Game.Orders.Order order, PostOrderResponse result)
         : base(GameServerMessageID.PostOrderResponse)
      {
         this.Order = order;
         this.Response = result;
      }

      public Cyrotor.Unity.Game.Orders.Order Order { get; private set; }

      public PostOrderResponse Response { get; private set; }

      protected override void Pack(BinaryWriter writer)
      {
         base.Pack(writer);
         if (this.Order != null)
         {
            var assemblyQualifiedName = this.Order.GetType().AssemblyQualifiedName;
            writer.Write(assemblyQualifiedName);
            if (!string.IsNullOrEmpty(assemblyQualifiedName))
            {
               this.Order.Pack(writer);
            }
         }
         else
         {
            writer.Write(string.Empty);
         }

         // The result comes after the order bytes, so Unpack reads it correctly only if the
         // order's Unpack consumes exactly the bytes its Pack wrote.
         writer.Write((int)this.Response);
      }

      protected override void Unpack(BinaryReader reader)
      {
         base.Unpack(reader);
         var assemblyQualifiedName = reader.ReadString();
         if (!string.IsNullOrEmpty(assemblyQualifiedName))
         {
            try
            {
               var type = Type.GetType(assemblyQualifiedName);
               // A name that does not resolve, or that names a type not derived from Order, leaves
               // Order null without throwing.
               if (type != null && typeof(Cyrotor.Unity.Game.Orders.Order).IsAssignableFrom(type))
               {
                  this.Order = FormatterServices.GetUninitializedObject(type) as Cyrotor.Unity.Game.Orders.Order;
                  if (this.Order != null)
                  {
                     this.Order.Unpack(reader);
                  }
               }
            }
            catch
            {
               // Order is cleared before rethrowing, so a failed read never leaves a partly filled
               // order; Response is not read in that case.
               this.Order = null;
               throw;
            }
         }

         this.Response = (PostOrderResponse)reader.ReadInt32();
      }
   }
