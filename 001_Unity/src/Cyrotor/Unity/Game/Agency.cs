namespace Cyrotor.Unity.Game
{
	using System;
	using System.Collections;
	using Cyrotor.Xml;
	using Cyrotor.Xml.Serialization;

	/// <summary>
	/// One department of an empire. Its life follows the empire's: Initialize once created, Load
	/// once its data is read, LoadGame once the whole game is loaded, Release at the end; each
	/// step runs the matching On* coroutine of the derived department.
	/// </summary>
	public abstract class Agency : IXmlSerializable, IDisposable
	{
		protected Agency(Empire empire)
		{
			if (empire == null)
			{
				throw new ArgumentNullException("empire");
			}

			this.Empire = empire;
		}

		public Empire Empire { get; private set; }

		public bool HasBeenInitialized { get; private set; }

		public bool HasBeenLoaded { get; private set; }

		public bool HasBeenLoadedInGame { get; private set; }

		public virtual StaticString Name
		{
			get
			{
				return new StaticString(this.GetType().Name);
			}
		}

		public void Dispose()
		{
			this.Release();
		}

		public IEnumerator Initialize()
		{
			if (this.HasBeenInitialized)
			{
				yield break;
			}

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
			if (this.HasBeenLoadedInGame)
			{
				yield break;
			}

			yield return this.OnLoadGame(game);
			this.HasBeenLoadedInGame = true;
		}

		public void Release()
		{
			if (!this.HasBeenInitialized && !this.HasBeenLoaded)
			{
				return;
			}

			this.OnRelease();
			this.HasBeenInitialized = false;
			this.HasBeenLoaded = false;
			this.HasBeenLoadedInGame = false;
		}

		/// <summary>
		/// Enters the department's element; the derived department then reads its own content.
		/// </summary>
		public virtual void ReadXml(XmlReader reader)
		{
			reader.ReadStartElement();
		}

		/// <summary>
		/// The department's element is opened by the caller, and the base writes nothing in it;
		/// the derived department writes its attributes and content.
		/// </summary>
		public virtual void WriteXml(XmlWriter writer)
		{
		}

		public override string ToString()
		{
			return string.Format("{0} of {1}", this.Name, this.Empire.Name);
		}

		protected virtual IEnumerator OnInitialize()
		{
			yield break;
		}

		protected virtual IEnumerator OnLoad()
		{
			yield break;
		}

		protected virtual IEnumerator OnLoadGame(Game game)
		{
			yield break;
		}

		protected virtual void OnRelease()
		{
		}
	}
}
