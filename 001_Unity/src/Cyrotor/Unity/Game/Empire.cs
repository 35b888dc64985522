namespace Cyrotor.Unity.Game
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Cyrotor.Unity.Simulation;

	/// <summary>
	/// The base of the game's empires: a simulation object (its properties and descriptors), an
	/// index among the game's empires, and the departments (agencies) that run it. Its life goes
	/// Initialize (agencies created and initialized), Load, LoadGame once the whole game is there,
	/// Release; each step runs the matching On* coroutine, whose base version runs the agencies'.
	/// </summary>
	public abstract class Empire : SimulationObjectWrapper
	{
		/// <summary>
		/// A step that a department runs at a moment of the turn (the context, e.g.
		/// "GameClientState_Turn_End"), as a coroutine.
		/// </summary>
		public delegate IEnumerator PassDelegate(string context, string name);

		private readonly List<Agency> agencies = new List<Agency>();

		private readonly Dictionary<string, List<KeyValuePair<string, PassDelegate>>> passesByContext = new Dictionary<string, List<KeyValuePair<string, PassDelegate>>>();

		protected Empire(StaticString name) : base(name)
		{
			this.Index = -1;
		}

		public IEnumerable<Agency> Agencies
		{
			get
			{
				return this.agencies;
			}
		}

		/// <summary>
		/// The empire's bit in masks of empires: 1 for index 0, 2 for index 1, 4 for index 2.
		/// </summary>
		public virtual int Bits
		{
			get
			{
				return this.Index < 0 ? 0 : 1 << this.Index;
			}
		}

		public bool HasBeenInitialized { get; private set; }

		public bool HasBeenLoaded { get; private set; }

		public int Index { get; set; }

		public virtual string LocalizedName
		{
			get
			{
				return (string)this.Name;
			}
		}

		public T GetAgency<T>() where T : Agency
		{
			for (int index = 0; index < this.agencies.Count; index++)
			{
				T agency = this.agencies[index] as T;
				if (agency != null)
				{
					return agency;
				}
			}

			return null;
		}

		/// <summary>
		/// Runs the passes registered for the context, in the order of registering, each to its
		/// end before the next starts.
		/// </summary>
		public IEnumerator DoPasses(string context)
		{
			List<KeyValuePair<string, PassDelegate>> passes;
			if (context == null || !this.passesByContext.TryGetValue(context, out passes))
			{
				yield break;
			}

			// A copy, since a pass may register others.
			KeyValuePair<string, PassDelegate>[] snapshot = passes.ToArray();
			for (int index = 0; index < snapshot.Length; index++)
			{
				IEnumerator pass = snapshot[index].Value(context, snapshot[index].Key);
				if (pass != null)
				{
					yield return pass;
				}
			}
		}

		public IEnumerator Initialize(int index)
		{
			if (this.HasBeenInitialized)
			{
				yield break;
			}

			this.Index = index;
			this.CreateAgencies();
			yield return this.OnInitialize();
			this.HasBeenInitialized = true;
		}

		public IEnumerator Load()
		{
			if (this.HasBeenLoaded)
			{
				yield break;
			}

			yield return this.OnLoad();
			this.HasBeenLoaded = true;
		}

		public IEnumerator LoadGame(Game game)
		{
			yield return this.OnLoadGame(game);
		}

		public void Release()
		{
			if (!this.HasBeenInitialized)
			{
				return;
			}

			this.OnRelease();
			this.HasBeenInitialized = false;
			this.HasBeenLoaded = false;
		}

		/// <summary>
		/// Registers a pass that DoPasses runs for the context.
		/// </summary>
		public void RegisterPass(string context, string name, PassDelegate pass)
		{
			if (string.IsNullOrEmpty(context))
			{
				throw new ArgumentNullException("context");
			}

			if (pass == null)
			{
				throw new ArgumentNullException("pass");
			}

			List<KeyValuePair<string, PassDelegate>> passes;
			if (!this.passesByContext.TryGetValue(context, out passes))
			{
				passes = new List<KeyValuePair<string, PassDelegate>>();
				this.passesByContext.Add(context, passes);
			}

			passes.Add(new KeyValuePair<string, PassDelegate>(name, pass));
		}

		public override string ToString()
		{
			return string.Format("{0} (#{1})", this.Name, this.Index);
		}

		/// <summary>
		/// Adds a department; an empire holds one department of each class.
		/// </summary>
		protected void AddAgency(Agency agency)
		{
			if (agency == null)
			{
				throw new ArgumentNullException("agency");
			}

			if (agency.Empire != this)
			{
				throw new ArgumentException("The agency belongs to another empire.", "agency");
			}

			if (this.agencies.Exists(match => match.GetType() == agency.GetType()))
			{
				throw new InvalidOperationException(string.Format("The empire already has an agency of type {0}.", agency.GetType()));
			}

			this.agencies.Add(agency);
		}

		/// <summary>
		/// Creates the departments, with AddAgency; the base creates none.
		/// </summary>
		protected virtual void CreateAgencies()
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.Release();
				this.agencies.Clear();
				this.passesByContext.Clear();
			}

			base.Dispose(disposing);
		}

		protected virtual IEnumerator OnInitialize()
		{
			for (int index = 0; index < this.agencies.Count; index++)
			{
				yield return this.agencies[index].Initialize();
			}
		}

		protected virtual IEnumerator OnLoad()
		{
			for (int index = 0; index < this.agencies.Count; index++)
			{
				yield return this.agencies[index].Load();
			}
		}

		protected virtual IEnumerator OnLoadGame(Game game)
		{
			for (int index = 0; index < this.agencies.Count; index++)
			{
				yield return this.agencies[index].LoadGame(game);
			}
		}

		protected virtual void OnRelease()
		{
			for (int index = this.agencies.Count - 1; index >= 0; index--)
			{
				this.agencies[index].Release();
			}
		}
	}
}
