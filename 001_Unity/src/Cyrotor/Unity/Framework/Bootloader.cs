namespace Cyrotor.Unity.Framework
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using UnityEngine;

	/// <summary>
	/// The first scene's component: it sizes the window, creates the <see cref="Application"/>, then one
	/// game object for each manager that provides a service (the most derived class of each), and ignites
	/// them all. The managers ignite side by side, since each may wait in its BindServices for services
	/// that others provide.
	/// </summary>
	public class Bootloader : Behaviour
	{
		private readonly List<Manager> managers = new List<Manager>();

		public Bootloader()
		{
		}

		/// <summary>
		/// True once every manager created at start has been ignited.
		/// </summary>
		public static bool HasIgnitedManagers { get; private set; }

		public IEnumerable<Manager> Managers
		{
			get
			{
				return this.managers;
			}
		}

		/// <summary>
		/// The classes of the managers the bootloader creates: every concrete class that derives from
		/// <see cref="Manager"/> and implements <see cref="IService"/>, less the application and any class
		/// that another of them derives from.
		/// </summary>
		public static Type[] GetManagerTypes()
		{
			List<Type> candidates = Bootloader.GetTypes(typeof(Manager))
				.Where(type => typeof(IService).IsAssignableFrom(type) && !typeof(Application).IsAssignableFrom(type))
				.ToList();
			return candidates
				.Where(type => !candidates.Any(other => other != type && type.IsAssignableFrom(other)))
				.OrderBy(type => type.FullName, StringComparer.Ordinal)
				.ToArray();
		}

		/// <summary>
		/// The concrete class deriving from (or being) <paramref name="baseType"/> that no other one derives
		/// from; the game's own class when it declares one.
		/// </summary>
		internal static Type FindMostDerivedType(Type baseType)
		{
			List<Type> candidates = Bootloader.GetTypes(baseType).ToList();
			if (!baseType.IsAbstract)
			{
				candidates.Add(baseType);
			}

			Type[] leaves = candidates.Where(type => !candidates.Any(other => other != type && type.IsAssignableFrom(other))).ToArray();
			if (leaves.Length > 1)
			{
				Diagnostics.LogWarning("[Bootloader] Several classes derive from '{0}': {1}; using the first.", baseType, string.Join(", ", leaves.Select(type => type.FullName).ToArray()));
			}

			return (leaves.Length > 0) ? leaves.OrderBy(type => type.FullName, StringComparer.Ordinal).First() : baseType;
		}

		/// <summary>
		/// Lets the game change the window's size before the application starts.
		/// </summary>
		protected virtual void AdjustWindowRect(ref int width, ref int height)
		{
		}

		protected override IEnumerator Start()
		{
			Application.Bootstrapper = this;
			Diagnostics.Log("[Bootloader] Starting...");

			int width = Screen.width;
			int height = Screen.height;
			this.AdjustWindowRect(ref width, ref height);
			if (width != Screen.width || height != Screen.height)
			{
				Screen.SetResolution(width, height, Screen.fullScreen);
			}

			// The application comes first: the managers read its registry while they bind.
			Type applicationType = Bootloader.FindMostDerivedType(typeof(Application));
			GameObject applicationObject = new GameObject(applicationType.Name);
			UnityEngine.Object.DontDestroyOnLoad(applicationObject);
			Application application = (Application)applicationObject.AddComponent(applicationType);
			yield return base.StartCoroutine(application.Initialize(Environment.GetCommandLineArgs()));
			yield return base.StartCoroutine(application.Ignite());

			foreach (Type type in Bootloader.GetManagerTypes())
			{
				GameObject managerObject = new GameObject(type.Name);
				UnityEngine.Object.DontDestroyOnLoad(managerObject);
				this.managers.Add((Manager)managerObject.AddComponent(type));
			}

			Diagnostics.Log("[Bootloader] Igniting {0} manager(s)...", this.managers.Count);
			foreach (Manager manager in this.managers)
			{
				base.StartCoroutine(manager.Ignite());
			}

			float reportTime = Time.realtimeSinceStartup + 5f;
			while (this.managers.Any(manager => !manager.HasBeenIgnited))
			{
				if (Time.realtimeSinceStartup >= reportTime)
				{
					reportTime = Time.realtimeSinceStartup + 5f;
					Diagnostics.LogWarning("[Bootloader] Still waiting for manager(s) to ignite: {0}.", string.Join(", ", this.managers.Where(manager => !manager.HasBeenIgnited).Select(manager => manager.GetType().Name).ToArray()));
				}

				yield return null;
			}

			Bootloader.HasIgnitedManagers = true;
			Diagnostics.Log("[Bootloader] All managers ignited.");
		}

		private static IEnumerable<Type> GetTypes(Type baseType)
		{
			Type[] types;
			try
			{
				types = baseType.Assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException exception)
			{
				types = exception.Types.Where(type => type != null).ToArray();
			}

			return types.Where(type => type != baseType && baseType.IsAssignableFrom(type) && type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters);
		}
	}
}
