using System;
using System.Collections;
using System.Reflection;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Xunit;

namespace Cyrotor.Tests
{
	public class OrderHandlerTests
	{
		/// <summary>
		/// The guard action posts its toggle order; on its way through the wire the server's lookup
		/// finds the empire's department of defense, whose preprocessor accepts it and whose
		/// processor sets the army guarding and tells the panels; the next execution posts the way
		/// back.
		/// </summary>
		[Fact]
		public void GuardActionIsProcessedByTheDepartmentOfDefense()
		{
			if (Services.GetService<IDownloadableContentService>() == null)
			{
				FrameworkTests.CreateManager<DownloadableContentManager>();
			}

			MajorEmpire empire = new MajorEmpire("OrderHandlerTests#0", null, 0);
			OrderHandlerTests.Initialize(empire, 0);
			global::Game game = new global::Game { Empires = new global::Empire[] { empire } };
			DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
			Army army = new Army(OrderHandlerTests.NewGUID());
			typeof(DepartmentOfDefense).GetMethod("AddArmy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(departmentOfDefense, new object[] { army });
			int changes = 0;
			departmentOfDefense.ArmyActionStateChange += (object sender, EventArgs e) => changes++;
			global::PlayerController playerController = new global::PlayerController(new Wire(game)) { PlayerID = "Player#0" };
			Ticket ticket;

			new ArmyAction_Guard().Execute(army, playerController, out ticket, null);
			Assert.True(army.IsGuarding);
			new ArmyAction_Guard().Execute(army, playerController, out ticket, null);
			Assert.False(army.IsGuarding);
			Assert.Equal(2, changes);
		}

		private static ulong lastGUID = 1000000UL;

		/// <summary>
		/// A GUID no other test uses: the game entity repository may be a service shared by the tests.
		/// </summary>
		internal static GameEntityGUID NewGUID()
		{
			return (GameEntityGUID)(++OrderHandlerTests.lastGUID);
		}

		/// <summary>
		/// Initializes an empire built by hand, which is released after the test (see GiveBackAttribute).
		/// </summary>
		internal static void Initialize(global::Empire empire, int index)
		{
			GiveBackAttribute.Empires.Add(empire);
			OrderHandlerTests.Run(empire.Initialize(index));
		}

		internal static void Run(IEnumerator coroutine)
		{
			while (coroutine.MoveNext())
			{
				if (coroutine.Current is IEnumerator)
				{
					OrderHandlerTests.Run((IEnumerator)coroutine.Current);
				}
			}
		}

		/// <summary>
		/// The way from the player to the server and back on one computer: the message is packed and
		/// read back, the server preprocesses the order and the client processes it.
		/// </summary>
		internal sealed class Wire : IGameInterface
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

			public void PostStateChange(Type type, params object[] parameters)
			{
				this.StateChange?.Invoke(this, null);
			}

			public void SendMessageToServer(ref Message message)
			{
				GameClientPostOrderMessage received = new GameClientPostOrderMessage();
				received.Unpack(message.Pack());
				OrderProcessorInfo info = GameServer.FindOrderProcessorInfo(this, this.Game, received.Order);
				Assert.True(info.Preprocess(received.Order));
				OrderHandlerTests.Run(info.Process(received.Order));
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
