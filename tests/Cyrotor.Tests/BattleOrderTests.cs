using System;
using System.Reflection;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The orders of a battle between two empires' armies, checked by the game server and processed
	/// by the game client of one computer.
	/// </summary>
	[Collection("Framework")]
	public class BattleOrderTests
	{
		/// <summary>
		/// An attack creates the encounter: the server keeps its battle encounter (attacker in group 0,
		/// defender in group 1, waiting in setup), the client registers the encounter and both armies
		/// are locked in it, so the attacker can't attack again. When the battle ends, the server drops
		/// it, the dead unit leaves the defender's army, the living keeps its health, both armies are
		/// free and, both having survived, the battle is a draw.
		/// </summary>
		[Fact]
		public void AnAttackCreatesAnEncounterWhoseEndTakesItsToll()
		{
			IGameService gameService = Services.GetService<IGameService>();
			ISessionService sessionService = Services.GetService<ISessionService>();
			Wire wire = null;
			// The wire adds the rank of its units to the database: it goes with the test.
			int revision = Databases.CurrentRevision;
			Databases.Commit();
			try
			{
				wire = new Wire();
				Army attacker = wire.CreateArmy(0, 10f);
				Army defender = wire.CreateArmy(1, 0f, 3f);
				Ticket ticket;

				new ArmyAction_Attack().Execute(attacker, ((global::Empire)attacker.Empire).PlayerControllers.Server, out ticket, null, defender);

				OrderCreateEncounter order = Assert.IsType<OrderCreateEncounter>(wire.Accepted[0]);
				BattleEncounter battleEncounter;
				Assert.True(((IBattleEncounterRepositoryService)wire.GameServer).TryGetValue(order.EncounterGUID, out battleEncounter));
				Assert.Equal(new byte[] { 0, 1 }, battleEncounter.BattleContenders.ConvertAll((BattleContender contender) => contender.Group).ToArray());
				Assert.All(battleEncounter.BattleContenders, (BattleContender contender) => Assert.Equal(ContenderState.Setup, contender.ContenderState));
				Encounter encounter;
				Assert.True(wire.Game.GetService<IEncounterRepositoryService>().TryGetValue(order.EncounterGUID, out encounter));
				Assert.Equal(EncounterState.Setup, encounter.EncounterState);
				Assert.True(attacker.IsInEncounter && defender.IsInEncounter);
				new ArmyAction_Attack().Execute(attacker, ((global::Empire)attacker.Empire).PlayerControllers.Server, out ticket, null, defender);
				Assert.Equal(2, wire.Accepted.Count);

				((global::Empire)attacker.Empire).PlayerControllers.Server.PostOrder(new OrderEndEncounter(order.EncounterGUID, false));

				Assert.False(((IBattleEncounterRepositoryService)wire.GameServer).TryGetValue(order.EncounterGUID, out battleEncounter));
				Assert.Equal(EncounterState.BattleHasEnded, encounter.EncounterState);
				Assert.Equal(EncounterResult.Draw, encounter.GetEncounterResultForEmpire((global::Empire)attacker.Empire));
				Assert.False(attacker.IsInEncounter || defender.IsInEncounter);
				Assert.Single(attacker.StandardUnits);
				Assert.Equal(3f, Assert.Single(defender.StandardUnits).GetPropertyValue(SimulationProperties.Health));
			}
			finally
			{
				// The test's server closes its message box, which the program's own server may need.
				if (wire != null)
				{
					wire.GameServer.Dispose();
				}

				if (gameService != null)
				{
					Services.AddService<IGameService>(gameService);
					Services.AddService<ISessionService>(sessionService);
				}

				Databases.RollbackTo(revision);
			}
		}

		/// <summary>
		/// One computer's game of two major empires, with its entity and encounter repositories, its
		/// server and its client: each order the empires' server controllers post is checked by the
		/// server and, once accepted, processed by the client (or by the department that has its
		/// handler).
		/// </summary>
		private sealed class Wire : IGameInterface
		{
			public Wire()
			{
				if (Services.GetService<IDownloadableContentService>() == null)
				{
					FrameworkTests.CreateManager<DownloadableContentManager>();
				}

				Databases.GetDatabase<BattleTargetingStrategy>(true);
				Databases.GetDatabase<UnitBodyDefinition>(true);
				Databases.GetDatabase<SimulationDescriptor>(true);
				if (!Databases.GetDatabase<UnitRank>(true).ContainsKey("BattleOrderTestsRank"))
				{
					Databases.GetDatabase<UnitRank>(true).Add(new UnitRank { Name = "BattleOrderTestsRank", LevelPropertyName = "Level" });
				}
				ISessionService sessionService = new GameObject("SessionManager").AddComponent<SessionManager>();
				Services.AddService<ISessionService>(sessionService);
				sessionService.CreateSession().Open(SessionMode.Single, 1);
				this.Game = new GameObject("Game").AddComponent<global::Game>();
				this.Game.Empires = new global::Empire[] { new MajorEmpire("BattleOrderTests#0", null, 0), new MajorEmpire("BattleOrderTests#1", null, 1) };
				Services.AddService<IGameService>(new GameService(this.Game));
				OrderHandlerTests.Run(new GameObject("GameEntityRepository").AddComponent<GameEntityRepository>().Ignite(this.Game));
				OrderHandlerTests.Run(new GameObject("EncounterRepository").AddComponent<EncounterRepository>().Ignite(this.Game));
				this.Game.Services.AddService<IMiragesService>(new GameObject("MiragesManager").AddComponent<MiragesManager>());
				this.GameServer = new GameServer((global::Session)sessionService.Session);
				// The client only processes here: it opens no message box (the program's own may be open).
				this.GameClient = (GameClient)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(GameClient));
				// Never constructed, it has nothing for its finalizer to dispose (whose lists it lacks: the finalizer
				// would throw on the collector's thread, and end the process, in a later test).
				GC.SuppressFinalize(this.GameClient);
				PropertyInfo game = typeof(GameInterface).GetProperty("Game");
				game.SetValue(this.GameServer, this.Game);
				game.SetValue(this.GameClient, this.Game);
				for (int index = 0; index < this.Game.Empires.Length; index++)
				{
					OrderHandlerTests.Initialize(this.Game.Empires[index], index);
					typeof(DepartmentOfDefense).GetProperty("GameEntityRepositoryService", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this.Game.Empires[index].GetAgency<DepartmentOfDefense>(), this.Game.GetService<IGameEntityRepositoryService>());
					this.Game.Empires[index].PlayerControllers.Server = new global::PlayerController(this) { PlayerID = "server" };
				}
			}

			public event EventHandler<FiniteStateChangeEventArgs> StateChange;

			public FiniteState CurrentState
			{
				get
				{
					return null;
				}
			}

			public SteamID SteamIDUser
			{
				get
				{
					return SteamID.Zero;
				}
			}

			public global::Game Game { get; private set; }

			public GameServer GameServer { get; private set; }

			public GameClient GameClient { get; private set; }

			public System.Collections.Generic.List<Cyrotor.Unity.Game.Orders.Order> Accepted { get; } = new System.Collections.Generic.List<Cyrotor.Unity.Game.Orders.Order>();

			/// <summary>
			/// An army of the empire with a unit of each given health, registered in the game.
			/// </summary>
			public Army CreateArmy(int empireIndex, params float[] healths)
			{
				IGameEntityRepositoryService repository = this.Game.GetService<IGameEntityRepositoryService>();
				Army army = new Army(repository.GenerateGUID());
				foreach (float health in healths)
				{
					Unit unit = new Unit(repository.GenerateGUID(), new UnitDesign("Unit") { UnitRankReference = new Cyrotor.Unity.Xml.XmlNamedReference("BattleOrderTestsRank") });
					string xml = string.Format(System.Globalization.CultureInfo.InvariantCulture, "<SimulationDescriptor Name='BattleOrderTestsUnit{0}' Type='Class'><SimulationPropertyDescriptors><SimulationPropertyDescriptor Name='Health' BaseValue='{0}'/></SimulationPropertyDescriptors></SimulationDescriptor>", health);
					unit.AddDescriptor((SimulationDescriptor)new System.Xml.Serialization.XmlSerializer(typeof(SimulationDescriptor)).Deserialize(new System.IO.StringReader(xml)), true);
					army.AddUnit(unit);
					repository.Register(unit);
				}

				typeof(DepartmentOfDefense).GetMethod("AddArmy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this.Game.Empires[empireIndex].GetAgency<DepartmentOfDefense>(), new object[] { army });
				return army;
			}

			public void PostStateChange(Type type, params object[] parameters)
			{
				this.StateChange?.Invoke(this, null);
			}

			public void SendMessageToServer(ref Message message)
			{
				GameClientPostOrderMessage received = new GameClientPostOrderMessage();
				received.Unpack(message.Pack());
				OrderProcessorInfo server = GameServer.FindOrderProcessorInfo(this.GameServer, this.Game, received.Order);
				try
				{
					if (server == null || !server.Preprocess(received.Order))
					{
						return;
					}
				}
				catch (TargetInvocationException)
				{
					// As the game server does, an order whose check throws is refused: here the
					// contenders' joining, which needs a world this game hasn't.
					return;
				}

				this.Accepted.Add(received.Order);
				System.Collections.IEnumerator processor = GameServer.FindOrderProcessorInfo(this.GameClient, this.Game, received.Order).Process(received.Order);
				if (processor != null)
				{
					OrderHandlerTests.Run(processor);
				}
			}

			public void Trace(Cyrotor.Unity.Game.Orders.Order order, out Ticket ticket, EventHandler<TicketRaisedEventArgs> eventHandler = null)
			{
				ticket = null;
			}

			public void Dispose()
			{
			}
		}

		private sealed class GameService : IGameService
		{
			public GameService(IGame game)
			{
				this.Game = game;
			}

			public event EventHandler<CreateGameCompleteEventArgs> CreateGameComplete;

			public event EventHandler<CreateGameProgressChangeEventArgs> CreateGameProgressChange;

			public event EventHandler<GameChangeEventArgs> GameChange;

			public IGame Game { get; private set; }

			public void CreateGame()
			{
			}

			public void ReleaseGame()
			{
			}
		}
	}
}
