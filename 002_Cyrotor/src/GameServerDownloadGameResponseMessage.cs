/*
 * Sends a whole save file to clients, and reads that file from disk when the server builds the
 * message. The payload is the requested save type as a byte, then a title, then a length-prefixed
 * byte array. Unpack reads them in the same order and limits the length to the bytes actually left
 * in the stream.
 */
using System;
using Cyrotor.Unity.Messaging;


   public class GameServerDownloadGameResponseMessage : GameServerMessage
   {
      public GameServerDownloadGameResponseMessage()
         : base(GameServerMessageID.DownloadGameResponse)
      {
      }

      public GameServerDownloadGameResponseMessage(GameSaveDescriptor gameSaveDescriptor, SaveType requestedSaveType = SaveType.InitialGameState, string title = "")
         : base(GameServerMessageID.DownloadGameResponse)
      {
         if (gameSaveDescriptor == null)
         {
            throw new ArgumentNullException("gameSaveDescriptor");
         }

         if (string.IsNullOrEmpty(gameSaveDescriptor.SourceFileName))
         {
            throw new InvalidOperationException("Game save descriptor source file name is either null or empty.");
         }

         try
         {
            // The whole file is loaded into memory here, so the message grows with the size of the
            // save; any I/O exception passes on to the caller.
            this.Binary = System.IO.File.ReadAllBytes(gameSaveDescriptor.SourceFileName);
         }
         catch
         {
            throw;
         }

         this.RequestedSaveType = requestedSaveType;
         this.Title = title;
      }

      public SaveType RequestedSaveType { get; set; }

      public string Title { get; set; }

      public byte[] Binary { get; set; }

      protected override void Pack(BinaryWriter writer)
      {
         base.Pack(writer);
         writer.Write((byte)this.RequestedSaveType);
         writer.Write(this.Title);
         if (this.Binary != null)
         {
            writer.Write(this.Binary.Length);
            writer.Write(this.Binary);
         }
         else
         {
            // A null Binary is sent as length 0, so both an empty array and null arrive as null on
            // the other side.
            writer.Write(0);
         }
      }

      protected override void Unpack(BinaryReader reader)
      {
         base.Unpack(reader);
         this.RequestedSaveType = (SaveType)reader.ReadByte();
         this.Title = reader.ReadString();
         int count = reader.ReadInt32();
         if (count > 0)
         {
            var stream = reader.BaseStream;
            if (stream != null && stream.CanSeek)
            {
               // On a seekable stream the count is limited to the remaining bytes: a count of 1000
               // with 600 bytes left reads 600.
               count = (int)Math.Min(count, Math.Max(0L, stream.Length - stream.Position));
            }

            this.Binary = reader.ReadBytes(count);
         }
         else
         {
            this.Binary = null;
         }
      }
   }
