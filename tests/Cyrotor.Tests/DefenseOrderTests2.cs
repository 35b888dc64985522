using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Xunit;

namespace Cyrotor.Tests
{
	public class DefenseOrderTests2
	{
		/// <summary>
		/// Each test has a game of its own: the last one's empires were released after it.
		/// </summary>
		public DefenseOrderTests2()
		{
			DefenseOrderTests2.game = null;
		}

		/// <summary>
		/// The attack action posts its order; the server's department of defense accepts an attack
		/// on another empire's army and begins the battle: it posts, through the empire's server
		/// controller, the encounter of the attacker and the defender; the two empires have not met,
		/// so the encounter learns that their relation does not allow the attack.
		/// </summary>
		[Fact]
		public void AttackOnAnotherEmpireBeginsAnEncounter()
		{
			Wire wire;
			Army attacker = DefenseOrderTests2.CreateArmy(0, out wire);
			Army defender = DefenseOrderTests2.CreateArmy(1, out wire);
			Ticket ticket;

			new ArmyAction_Attack().Execute(attacker, ((global::Empire)attacker.Empire).PlayerControllers.Server, out ticket, null, defender);

			Assert.Equal(new bool[] { true }, wire.Preprocessed.ToArray());
			OrderCreateEncounter encounter = Assert.IsType<OrderCreateEncounter>(wire.Orders[1]);
			Assert.Equal(new GameEntityGUID[] { attacker.GUID, defender.GUID }, encounter.ContenderGUIDs);
			Assert.False(encounter.IsAttackAllowedByDiplomacy);
			Assert.True(encounter.EncounterGUID.IsValid);
		}

		/// <summary>
		/// An army never attacks an army of its own empire: no battle begins.
		/// </summary>
		[Fact]
		public void AttackOnAnArmyOfTheSameEmpireIsRefused()
		{
			Wire wire;
			Army attacker = DefenseOrderTests2.CreateArmy(0, out wire);
			Army defender = DefenseOrderTests2.CreateArmy(0, out wire);
			Ticket ticket;

			new ArmyAction_Attack().Execute(attacker, ((global::Empire)attacker.Empire).PlayerControllers.Server, out ticket, null, defender);

			Assert.Equal(new bool[] { false }, wire.Preprocessed.ToArray());
		}

		/// <summary>
		/// An army of one unit, of empire 0 or 1 of a game of two major empires that share one entity
		/// repository and one wire (the empires' server controllers post on it).
		/// </summary>
		private static Army CreateArmy(int empireIndex, out Wire wire)
		{
			if (DefenseOrderTests2.game == null)
			{
				if (Services.GetService<IDownloadableContentService>() == null)
				{
					FrameworkTests.CreateManager<DownloadableContentManager>();
				}
				DefenseOrderTests2.game = new global::Game { Empires = new global::Empire[] { new MajorEmpire("DefenseOrderTests2#0", null, 0), new MajorEmpire("DefenseOrderTests2#1", null, 1) } };
				DefenseOrderTests2.repository = new GameEntityRepository();
				for (int index = 0; index < DefenseOrderTests2.game.Empires.Length; index++)
				{
					OrderHandlerTests.Initialize(DefenseOrderTests2.game.Empires[index], index);
					typeof(DepartmentOfDefense).GetProperty("GameEntityRepositoryService", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(DefenseOrderTests2.game.Empires[index].GetAgency<DepartmentOfDefense>(), DefenseOrderTests2.repository);
					// No world here: the program's game, if another test started one, is not this game's.
					typeof(DepartmentOfDefense).GetProperty("PathfindingService", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(DefenseOrderTests2.game.Empires[index].GetAgency<DepartmentOfDefense>(), null);
					typeof(DepartmentOfDefense).GetProperty("WorldPositionningService", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(DefenseOrderTests2.game.Empires[index].GetAgency<DepartmentOfDefense>(), null);
				}
			}
			wire = new Wire(DefenseOrderTests2.game);
			foreach (global::Empire empire in DefenseOrderTests2.game.Empires)
			{
				empire.PlayerControllers.Server = new global::PlayerController(wire) { PlayerID = "server" };
			}
			Army army = new Army(DefenseOrderTests2.repository.GenerateGUID());
			army.AddUnit(new Unit(DefenseOrderTests2.repository.GenerateGUID(), new UnitDesign("Unit")));
			typeof(DepartmentOfDefense).GetMethod("AddArmy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(DefenseOrderTests2.game.Empires[empireIndex].GetAgency<DepartmentOfDefense>(), new object[] { army });
			return army;
		}

		private static global::Game game;

		private static GameEntityRepository repository;

		/// <summary>
		/// The way to the server on one computer that keeps what it carried: each order, read back
		/// from its message, and the server's answer to those it has a check for; an accepted order
		/// is processed.
		/// </summary>
		private sealed class Wire : IGameInterface
		{
			public Wire(global::Game game)
			{
				this.Game = game;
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

			public List<Cyrotor.Unity.Game.Orders.Order> Orders { get; } = new List<Cyrotor.Unity.Game.Orders.Order>();

			public List<bool> Preprocessed { get; } = new List<bool>();

			public void PostStateChange(Type type, params object[] parameters)
			{
				this.StateChange?.Invoke(this, null);
			}

			public void SendMessageToServer(ref Message message)
			{
				GameClientPostOrderMessage received = new GameClientPostOrderMessage();
				received.Unpack(message.Pack());
				this.Orders.Add(received.Order);
				OrderProcessorInfo info = GameServer.FindOrderProcessorInfo(this, this.Game, received.Order);
				if (info == null)
				{
					return;
				}
				bool accepted = info.Preprocess(received.Order);
				this.Preprocessed.Add(accepted);
				IEnumerator processor = accepted ? info.Process(received.Order) : null;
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
	}
}
