using System;
using System.Collections.Generic;
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Xunit.Sdk;

namespace Cyrotor.Tests
{
	/// <summary>
	/// After each test, what it built by hand beside the program goes, so that the next test, of whatever class, finds
	/// the program as this one found it: the empires it initialized by hand (their departments register with the
	/// program's services: the end of turn's validators...) are released, and the services it registered give way to
	/// those it found (or to none), unless it started the program.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class GiveBackAttribute : BeforeAfterTestAttribute
	{
		/// <summary>
		/// The empires the test has initialized by hand (see OrderHandlerTests.Initialize).
		/// </summary>
		internal static readonly List<global::Empire> Empires = new List<global::Empire>();

		private static Dictionary<Type, object> found;

		/// <summary>
		/// The program's services by the type they are registered under (Services keeps them to itself).
		/// </summary>
		private static Dictionary<Type, object> Registered
		{
			get
			{
				object container = typeof(Services).GetField("container", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
				return (Dictionary<Type, object>)typeof(ServiceContainer).GetField("services", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(container);
			}
		}

		public override void Before(MethodInfo methodUnderTest)
		{
			GiveBackAttribute.found = new Dictionary<Type, object>(GiveBackAttribute.Registered);
		}

		public override void After(MethodInfo methodUnderTest)
		{
			foreach (global::Empire empire in GiveBackAttribute.Empires)
			{
				empire.Release();
			}

			GiveBackAttribute.Empires.Clear();
			Dictionary<Type, object> registered = GiveBackAttribute.Registered;
			object runtimeService;
			GiveBackAttribute.found.TryGetValue(typeof(IRuntimeService), out runtimeService);
			if (Services.GetService<IRuntimeService>() == runtimeService)
			{
				registered.Clear();
				foreach (KeyValuePair<Type, object> service in GiveBackAttribute.found)
				{
					registered.Add(service.Key, service.Value);
				}
			}
		}
	}
}
