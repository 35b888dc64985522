/*
 * Checks the core library's building blocks one at a time: interned names, snapshot and XML round
 * trips, archived tables and grid maps, the simulation and path trees, logging and coroutines. The
 * serialization tests go through RoundTrip, which writes a value to an XML string, reads it back,
 * and requires that nothing is left unread. The path tests use Count, which counts the nodes a
 * path reaches in a small tree of tagged Node objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Cyrotor.IO;
using Cyrotor.Path;
using Cyrotor.Utilities.Maps;
using Xunit;

namespace Cyrotor.Tests
{
	public class CoreTests
	{
		[Fact]
		public void StaticStringsOfEqualTextAreOneName()
		{
			// A name built with the constructor and one converted from text compare equal with ==.
			// Two conversions of the same text return the very same object, and share one string
			// and one Handle.
			StaticString made = new StaticString("CoreTests/Name");
			StaticString converted = "CoreTests/Name";
			Assert.True(made == converted);
			Assert.Same(converted, (StaticString)"CoreTests/Name");
			Assert.Same((string)made, (string)converted);
			Assert.Equal(made.Handle, converted.Handle);
			// Equal names must hash alike: a key stored with one name is found with the other.
			Dictionary<StaticString, int> byName = new Dictionary<StaticString, int> { { made, 1 } };
			Assert.Equal(1, byName[converted]);
			Assert.True(StaticString.Exists("CoreTests/Name"));
			Assert.False(made == (StaticString)"CoreTests/Other");
		}

		[Fact]
		public void StaticStringEmptiness()
		{
			// A null reference, Empty and the empty string are all treated as empty, and Empty's
			// Handle is 0.
			Assert.True(StaticString.IsNullOrEmpty(null));
			Assert.True(StaticString.IsNullOrEmpty(StaticString.Empty));
			Assert.True(StaticString.IsNullOrEmpty(""));
			Assert.Equal(0, StaticString.Empty.Handle);
			Assert.False(StaticString.IsNullOrEmpty("x"));
			Assert.True((StaticString)(string)null == null);
		}

		[Fact]
		public void SnapshotTreeWrittenAndReadBack()
		{
			Snapshot root = new Snapshot("Root");
			root.Tags.AddTag("Winter");
			root.Write("Food", 1.5f);
			// A child snapshot with nothing written in it must still be found after the round
			// trip.
			root.TakeSnapshot("Empty");
			root.TakeSnapshot("Child").Write("Gold", 3f);
			Snapshot read = RoundTrip(root);
			float value;
			Snapshot child;
			Assert.Equal("Root", read.Name);
			Assert.True(read.Tags.Contains("Winter"));
			Assert.True(read.TryRead("Food", out value) && value == 1.5f);
			Assert.True(read.TryGetSnapshot("Empty", out child));
			Assert.True(read.TryGetSnapshot("Child", out child) && child.TryRead("Gold", out value) && value == 3f);
		}

		[Fact]
		public void VersionsAndTypedAttributesReadBackInOrder()
		{
			StringWriter text = new StringWriter();
			using (Cyrotor.Xml.XmlWriter writer = Cyrotor.Xml.XmlWriter.Create(text))
			{
				writer.WriteStartElement("Message");
				// Two version attributes are written, 6 and then 3.
				writer.WriteVersionAttribute(6);
				writer.WriteVersionAttribute(3);
				writer.WriteAttributeString<GameEntityGUID>("Guid", 42UL);
				writer.WriteAttributeString<DayOfWeek>("Day", DayOfWeek.Friday);
				writer.WriteElementString<float>("Ratio", 0.1f);
				writer.WriteEndElement();
			}

			using (Cyrotor.Xml.XmlReader reader = Cyrotor.Xml.XmlReader.Create(new StringReader(text.ToString())))
			{
				// Version attributes are read back in the order they were written, 6 then 3. A
				// third read, with none left, gives 1.
				Assert.Equal(6, reader.ReadVersionAttribute());
				Assert.Equal(3, reader.ReadVersionAttribute());
				Assert.Equal(1, reader.ReadVersionAttribute());
				Assert.Equal((GameEntityGUID)42UL, reader.GetAttribute<GameEntityGUID>("Guid"));
				Assert.Equal(DayOfWeek.Friday, reader.GetAttribute<DayOfWeek>("Day"));
				// A missing attribute gives the default passed in, here -1.
				Assert.Equal(-1, reader.GetAttribute<int>("Missing", -1));
				// All attributes are read before ReadStartElement moves past the element's start
				// tag.
				reader.ReadStartElement("Message");
				Assert.Equal(0.1f, reader.ReadElementString<float>("Ratio"));
				reader.ReadEndElement("Message");
				Assert.True(reader.EOF);
			}
		}

		[Fact]
		public void TableSavedInArchiveAndLoadedBack()
		{
			// A GUID in the file name keeps runs from sharing a file, and the finally block
			// deletes the file.
			string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "CoreTests-" + Guid.NewGuid() + ".zip");
			StaticString tableID = "Atlas/Tables/Terrains";
			try
			{
				Atlas atlas = new Atlas();
				// The table ID is registered with its map type on the atlas that writes, and again
				// on the one that reads.
				atlas.RegisterMapType<Map<TerrainTypeName>>(tableID);
				// The table holds two entries: one with type value 7 named Forest, and a null
				// entry that must still be null after loading.
				atlas.AddMap(new Map<TerrainTypeName>(tableID, new[] { new TerrainTypeName { TypeValue = 7, Value = "Forest" }, null }));
				using (Archive archive = Archive.Open(file, ArchiveMode.Create))
				{
					atlas.Serialize(archive, tableID);
				}

				Atlas loaded = new Atlas();
				loaded.RegisterMapType<Map<TerrainTypeName>>(tableID);
				loaded.RegisterMapType<Map<TerrainTypeName>>("Atlas/Tables/Missing");
				using (Archive archive = Archive.Open(file, ArchiveMode.Read))
				{
					Assert.True(loaded.Deserialize(archive, tableID));
					// An ID that is registered but has no table in the archive makes Deserialize
					// return false.
					Assert.False(loaded.Deserialize(archive, "Atlas/Tables/Missing"));
				}

				Map<TerrainTypeName> table = loaded.GetMap(tableID) as Map<TerrainTypeName>;
				StaticString name = StaticString.Empty;
				// TryGetValue fills name by reference from the Value of the entry at index 0.
				Assert.True(table.Data.TryGetValue(0, ref name));
				Assert.Equal("Forest", (string)name);
				Assert.Equal((short)7, table.Data[0].TypeValue);
				Assert.Null(table.Data[1]);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void GridMapAddressesRowsThenColumns()
		{
			// The map is 3 wide and 2 high, and its data is stored row by row, so row 1, column 2
			// is at index 1 * 3 + 2 = 5.
			GridMap<short> map = new GridMap<short>("Regions", 3, 2, null);
			map.SetValue(1, 2, 5);
			Assert.Equal((short)5, map.Data[(1 * 3) + 2]);
			// An array of 5 values does not fit 3 × 2 = 6 cells, so it is refused.
			Assert.Throws<ArgumentException>(() => new GridMap<short>("Bad", 3, 2, new short[5]));
			// An atlas with no registered map types refuses this map.
			Assert.Throws<ArgumentException>(() => new Atlas().AddMap(map));
		}

		[Fact]
		public void GridMapTakesAGridOfRowsAndColumns()
		{
			// The array is indexed [row, column], so byte[2, 3] fits width 3 and height 2; given
			// as width 2 and height 3, the same grid is refused.
			byte[,] grid = new byte[2, 3];
			grid[1, 2] = 7;
			GridMap<byte> map = new GridMap<byte>("Orbs", 3, 2, grid);
			Assert.Equal((byte)7, map.GetValue(1, 2));
			Assert.Throws<ArgumentException>(() => new GridMap<byte>("Bad", 2, 3, grid));
		}

		[Fact]
		public void SimulationChildrenKeptInNameOrderAndAddedOnce()
		{
			Cyrotor.Unity.Simulation.SimulationObject parent = new Cyrotor.Unity.Simulation.SimulationObject("CoreTests/Parent");
			foreach (string name in new[] { "C", "A", "B" })
			{
				// Children are added in the order C, A, B, then a second B is added.
				parent.AddChild(new Cyrotor.Unity.Simulation.SimulationObject(name));
			}

			parent.AddChild(new Cyrotor.Unity.Simulation.SimulationObject("B"));
			// The list comes back sorted by name, and B appears only once.
			Assert.Equal(new[] { "A", "B", "C" }, parent.Children.ConvertAll(child => (string)child.Name));
		}

		[Fact]
		public void TradeRouteRegionListsReadBack()
		{
			TradeRoute route = new TradeRoute { Distance = 4, IntermediateRegions = new List<short> { 3, 17, 42 }, IntermediateRegionsOfTypeOceanic = new List<short>() };
			TradeRoute read = RoundTrip(route);
			Assert.Equal((short)4, read.Distance);
			Assert.Equal(new List<short> { 3, 17, 42 }, read.IntermediateRegions);
			Assert.Empty(read.IntermediateRegionsOfTypeOceanic);

			// A version-1 route has no oceanic list, and is saved again with an empty one.
			using (Cyrotor.Xml.XmlReader reader = Cyrotor.Xml.XmlReader.Create(new StringReader("<TradeRoute Distance=\"4\"><IntermediateRegions>3,17</IntermediateRegions></TradeRoute>")))
			{
				// The version-1 element is read, then written and read again through RoundTrip.
				TradeRoute old = RoundTrip(reader.ReadElementSerializable<TradeRoute>());
				Assert.Equal(new List<short> { 3, 17 }, old.IntermediateRegions);
				Assert.Empty(old.IntermediateRegionsOfTypeOceanic);
			}
		}

		[Fact]
		public void WildcardsMatchOneOrAnyCharacters()
		{
			// Each ? matches exactly one character. With the third argument true, case is ignored,
			// so "Hand_L02" matches "hand_l??"; with it false, it does not.
			Assert.True(Cyrotor.String.WildcardCompare("Hand_L02", "hand_l??", true));
			Assert.False(Cyrotor.String.WildcardCompare("Hand_L02", "hand_l??", false));
			// A * matches any run of characters, even when the text that follows it also occurs
			// earlier, as in "abcbc" against "a*bc".
			Assert.True(Cyrotor.String.WildcardCompare("UnitBrokenLordsHero", "Unit*Hero", false));
			Assert.True(Cyrotor.String.WildcardCompare("abcbc", "a*bc", false));
			// "L023" has one character more than the two ? allow, so it does not match.
			Assert.False(Cyrotor.String.WildcardCompare("Hand_L023", "Hand_L??", false));
		}

		[Fact]
		public void PathLeadsDownAndUpTheTree()
		{
			// The tree is an empire with two cities and an army below it. Only the first city
			// carries the Capital tag.
			Node empire = new Node(null, "ClassEmpire");
			Node city = new Node(empire, "ClassCity", "Capital");
			new Node(empire, "ClassCity");
			new Node(empire, "ClassArmy");
			// The path's first token matches the start node itself, so "ClassEmpire/ClassCity"
			// from the empire reaches both cities. Adding ",!Capital" leaves only the city without
			// that tag.
			Assert.Equal(2, Count(empire, "ClassEmpire/ClassCity"));
			Assert.Equal(1, Count(empire, "ClassEmpire/ClassCity,!Capital"));
			// From a city, "../ClassEmpire" matches its parent, and ".../ClassEmpire/ClassArmy"
			// reaches the single army.
			Assert.Equal(1, Count(city, "../ClassEmpire"));
			Assert.Equal(1, Count(city, ".../ClassEmpire/ClassArmy"));
		}

		[Fact]
		public void PathThatLeadsNowhere()
		{
			Node empire = new Node(null, "ClassEmpire");
			new Node(empire, "ClassCity");
			Assert.Equal(0, Count(empire, "ClassEmpire/ClassVillage"));
			// The root has no parent, so ".." finds nothing. "ClassCity" fails because the start
			// node is an empire.
			Assert.Equal(0, Count(empire, "../ClassEmpire"));
			Assert.Equal(0, Count(empire, "ClassCity"));
		}

		[Fact]
		public void PathTokensKeepInversionAndGlobalFlags()
		{
			PathTokens tokens = new PathTokens();
			// Spaces after commas are dropped. "!" marks the second token as inverted, "#" sets
			// global bit 0 on the third, and ToString writes all three back without the spaces.
			tokens.Parse("A, !B,#C");
			Assert.Equal(3, tokens.Length);
			Assert.True(tokens.IsInverted(1) && !tokens.IsInverted(0));
			Assert.True(tokens.GetGlobalBit(2, 0));
			Assert.Equal("A,!B,#C", tokens.ToString());
		}

		[Fact]
		public void StdoutMessagesReachListenersWithTheirFlag()
		{
			List<Diagnostics.LogMessage> messages = new List<Diagnostics.LogMessage>();
			Action<Diagnostics.LogMessage> listener = message => messages.Add(message);
			Diagnostics.MessageLogged += listener;
			try
			{
				// Stdout.Log formats its arguments and marks the message with Stdout.Flag.
				// Diagnostics.Log leaves the flags at 0.
				Stdout.Log("{0} joined", "Player");
				Diagnostics.Log("plain");
			}
			finally
			{
				// The listener is removed in finally, so later tests do not add to this list.
				Diagnostics.MessageLogged -= listener;
			}

			// Contains is used rather than an exact list, since other messages may also be logged
			// while the listener is attached.
			Assert.Contains(messages, message => (message.Flags & Stdout.Flag) != 0 && message.Message == "Player joined");
			Assert.Contains(messages, message => message.Flags == 0 && message.Message == "plain");
		}

		[Fact]
		public void CoroutineRunsNestedRoutinesStepByStep()
		{
			List<int> steps = new List<int>();
			// The asserts fix the pace: StartCoroutine itself does step 1, one Run reaches step 2
			// inside the nested Inner, and RunUntilIsFinished goes back to Outer for step 3.
			Coroutine coroutine = Coroutine.StartCoroutine(Outer(steps));
			Assert.Equal(new[] { 1 }, steps);
			coroutine.Run();
			Assert.Equal(new[] { 1, 2 }, steps);
			coroutine.RunUntilIsFinished();
			Assert.Equal(new[] { 1, 2, 3 }, steps);
			Assert.True(coroutine.IsFinished);
		}

		[Fact]
		public void CoroutineExceptionGoesToItsHandler()
		{
			Exception handled = null;
			// The exception from the routine's first step goes to the handler given to
			// StartCoroutine. It also finishes the coroutine and is kept as LastException.
			Coroutine coroutine = Coroutine.StartCoroutine(Failing(), (sender, e) => handled = e.Exception);
			Assert.True(coroutine.IsFinished);
			Assert.IsType<InvalidOperationException>(handled);
			Assert.Same(handled, coroutine.LastException);
		}

		[Fact]
		public void TagsParsedFromTextAndWrittenBack()
		{
			// The text is split on commas and semicolons and spaces are trimmed, so "ClassCity,
			// Capital;Capital" gives two tags, with the duplicate Capital kept once.
			Tags tags = "ClassCity, Capital;Capital";
			Assert.Equal(2, tags.Length);
			Assert.Equal("ClassCity,Capital", tags.ToString());
			// Contains with another set is true only when every tag of that set is present.
			Assert.True(tags.Contains(new Tags("Capital")));
			Assert.False(tags.Contains(new Tags("Capital", "Coastal")));
		}

		/// <summary>
		/// Writes value as a single element, reads it back as T, and requires the reader to be at
		/// the end, so the element must have written nothing extra.
		/// </summary>
		private static T RoundTrip<T>(T value) where T : Cyrotor.Xml.Serialization.IXmlSerializable
		{
			StringWriter text = new StringWriter();
			using (Cyrotor.Xml.XmlWriter writer = Cyrotor.Xml.XmlWriter.Create(text))
			{
				// WriteElementSerializable takes a ref of the interface type, so value is first
				// copied into a local of that type.
				Cyrotor.Xml.Serialization.IXmlSerializable serializable = value;
				writer.WriteElementSerializable(ref serializable);
			}

			using (Cyrotor.Xml.XmlReader reader = Cyrotor.Xml.XmlReader.Create(new StringReader(text.ToString())))
			{
				T read = reader.ReadElementSerializable<T>();
				Assert.True(reader.EOF);
				return read;
			}
		}

		/// <summary>
		/// Counts every node the navigator visits for the path from start. The callback always
		/// returns Continue, so each match is counted.
		/// </summary>
		private static int Count(Node start, string path)
		{
			int count = 0;
			PathNavigator<Node> navigator = new PathNavigator<Node>((node, index) => { count++; return PathNavigator<Node>.Result.Continue; }, PathNavigatorSemantic.CheckValidity);
			navigator.Traverse(start, new Path<Node>(path), 0);
			return count;
		}

		private static IEnumerator Outer(List<int> steps)
		{
			steps.Add(1);
			yield return Inner(steps);
			steps.Add(3);
		}

		private static IEnumerator Inner(List<int> steps)
		{
			yield return null;
			steps.Add(2);
			yield return null;
		}

		private static IEnumerator Failing()
		{
			// The unreachable yield break makes this method an iterator. The throw therefore
			// happens on the coroutine's first step, not when Failing() is called.
			throw new InvalidOperationException();
#pragma warning disable CS0162
			yield break;
#pragma warning restore CS0162
		}

		/// <summary>
		/// A minimal tagged node for the path tests. Its constructor adds the node to its parent's
		/// children, so a tree is built just by creating nodes from the top down.
		/// </summary>
		private sealed class Node : IPathCompliant<Node>
		{
			public Node(Node parent, params string[] tags)
			{
				this.Parent = parent;
				this.Children = new List<Node>();
				this.Tags = new Tags();
				foreach (string tag in tags)
				{
					this.Tags.AddTag(tag);
				}

				if (parent != null)
				{
					parent.Children.Add(this);
				}
			}

			public Node Parent { get; private set; }

			public List<Node> Children { get; private set; }

			public Tags Tags { get; private set; }
		}
	}
}
