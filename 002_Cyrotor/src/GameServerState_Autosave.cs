/*
 * Runs one autosave as a coroutine and then moves the server to GameServerState_Transition. Begin
 * starts the coroutine, each Run advances it by one step, and once it finishes Run posts the state
 * change. End drops the coroutine.
 */
using System.Collections;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using Path = System.IO.Path;


   public class GameServerState_Autosave : GameServerState
   {
      private Coroutine coroutine;

      public GameServerState_Autosave(GameServer gameServer) : base(gameServer)
      {
      }

      public override void Begin(params object[] parameters)
      {
         base.Begin(parameters);
         this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), null);
      }

      public override void End(bool abort)
      {
         this.coroutine = null;
         base.End(abort);
      }

      public override void Run()
      {
         base.Run();
         this.coroutine.Run();
         if (this.coroutine.IsFinished)
         {
            this.GameServer.PostStateChange(typeof(GameServerState_Transition));
         }
      }

      private IEnumerator RunAsync()
      {
         var gameSerializationService = Services.GetService<IGameSerializationService>();
         if (gameSerializationService != null && !TutorialManager.IsActivated)
         {
            // If the current save already belongs to this turn, the coroutine ends at once and the
            // state passes straight to the transition; the same happens when the service is
            // missing or the tutorial is active.
            if (gameSerializationService.GameSaveDescriptor != null && gameSerializationService.GameSaveDescriptor.Turn == this.GameServer.Game.Turn)
            {
               yield break;
            }

            var title = "%AutoSaveFileName";
            var outputFileName = Path.Combine(Application.GameSaveDirectory, string.Format("{0}.sav", title));
            // The title is also used as the file name, so every autosave writes to the same path
            // in the save directory.
            var options = GameSaveOptions.AutoSave | GameSaveOptions.Incremental;
            yield return gameSerializationService.SaveGameAsync(title, outputFileName, options);
            this.GameServer.LastAutoGameSaveDescriptor = gameSerializationService.GameSaveDescriptor;
            // Outside single-player sessions, the new save is sent to all clients tagged as
            // LastAutoSave.
            if (this.GameServer.Session.SessionMode != SessionMode.Single)
            {
               Message downloadGameResponseMessage = new GameServerDownloadGameResponseMessage(gameSerializationService.GameSaveDescriptor, SaveType.LastAutoSave, string.Empty);
               this.GameServer.SendMessageToClients(ref downloadGameResponseMessage);
            }
         }
      }
   }
