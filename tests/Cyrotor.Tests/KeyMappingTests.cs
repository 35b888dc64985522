/*
 * Checks that a binding changes only the temporary mapping until applied, that a forbidden key or
 * another action's key is reported at bind time, and that revert and reset undo the change.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	[Collection("Framework")]
	public class KeyMappingTests
	{
		[Fact]
		public void KeyMappingKeepsAppliedBindingsInTheRegistryAndResets()
		{
			KeyMappingManager keyMapping = FrameworkTests.CreateManager<KeyMappingManager>();
			// The registry keeps each action's binding under the primary key prefix followed by
			// the action's name.
			string path = KeyMappingManager.Registers.PrimaryKey + KeyAction.ControlBindingsEmpire.ToString();
			Assert.Equal("F1 None Anywhere", Cyrotor.Unity.Framework.Application.Registry.GetValue(path));

			Assert.Equal(KeyBindingResult.ForbiddenKey, keyMapping.Bind(KeyAction.ControlBindingsEmpire, new KeyConfig(KeyCode.Escape), true));
			Assert.Equal(KeyBindingResult.Success, keyMapping.Bind(KeyAction.ControlBindingsEmpire, new KeyConfig(KeyCode.G), true));
			// Bind alone leaves the registry as it was.
			Assert.Equal("F1 None Anywhere", Cyrotor.Unity.Framework.Application.Registry.GetValue(path));
			keyMapping.ApplyBindings();
			Assert.Equal("G None Anywhere", Cyrotor.Unity.Framework.Application.Registry.GetValue(path));

			// F2 belongs to the city list: binding it elsewhere takes it from there.
			Assert.Equal(KeyBindingResult.OverrideOfAnotherKey, keyMapping.Bind(KeyAction.ControlBindingsEmpire, new KeyConfig(KeyCode.F2), true));
			Assert.Equal(KeyCode.None, keyMapping.TemporaryMapping.PrimaryKeyCodes[(int)KeyAction.ControlBindingsCityList].Key);
			keyMapping.RevertBindings();
			Assert.Equal(KeyCode.F2, keyMapping.TemporaryMapping.PrimaryKeyCodes[(int)KeyAction.ControlBindingsCityList].Key);

			// Reset writes the default back to the registry even after G was applied.
			keyMapping.ResetDefault();
			Assert.Equal("F1 None Anywhere", Cyrotor.Unity.Framework.Application.Registry.GetValue(path));
		}
	}
}
