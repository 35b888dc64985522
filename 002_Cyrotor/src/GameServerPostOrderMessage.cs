/*
 * Sends one order of any Order subtype. Pack writes the order's runtime assembly-qualified type
 * name and then lets the order pack its own fields. Unpack resolves that name to a type and
 * accepts it only if it derives from Order. It then creates the object without running a
 * constructor and has the order unpack itself from the same reader.
 */
using System;
using System.Runtime.Serialization;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;


   public class GameServerPostOrderMessage : GameServerMessage
   {
      public GameServerPostOrderMessage()
         : base(GameServerMessageID.PostOrder)
      {
      }

      public GameServerPostOrderMessage(Cyrotor.Unity.Game.Orders.Order order)
         : base(GameServerMessageID.PostOrder)
      {
         this.Order = order;
      }

      public Cyrotor.Unity.Game.Orders.Order Order { get; private set; }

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
            // An empty name marks a missing order; Unpack reads it and leaves Order null.
            writer.Write(string.Empty);
         }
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
               if (type != null && typeof(Cyrotor.Unity.Game.Orders.Order).IsAssignableFrom(type))
               {
                  // GetUninitializedObject skips constructors, so the order's own Unpack must set
                  // every field it needs.
                  this.Order = FormatterServices.GetUninitializedObject(type) as Cyrotor.Unity.Game.Orders.Order;
                  if (this.Order != null)
                  {
                     this.Order.Unpack(reader);
                  }
               }
            }
            catch
            {
               // On any failure Order is reset before the exception is rethrown, so a partly read
               // order is not left visible.
               this.Order = null;
               throw;
            }
         }
      }
   }
