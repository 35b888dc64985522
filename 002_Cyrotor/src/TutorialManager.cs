using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The tutorial of a game (ITutorialService): while it is active, the tutorial's quests store
/// values under keys (QuestBehaviourTreeNode_Action_Tutorial_SetValue) and the panels read them to
/// lock or unlock their buttons, cursors and notifications; a key that holds no value reads as the
/// caller's default. Values are kept as invariant text and converted to the type asked for.
/// </summary>
public class TutorialManager : GameAncillary, IService, ITutorialService
{
	public static readonly StaticString EnableBuyoutKey = new StaticString("EnableBuyout");

	public static readonly StaticString EnableDeploymentButtonKey = new StaticString("EnableDeploymentButton");

	public static readonly StaticString EnableEmptyCursorKey = new StaticString("EnableEmptyCursor");

	public static readonly StaticString EnableHeroAssignmentKey = new StaticString("EnableHeroAssignment");

	public static readonly StaticString EnableTargetingButtonKey = new StaticString("EnableTargetingButton");

	private readonly Dictionary<StaticString, string> values = new Dictionary<StaticString, string>();

	/// <summary>
	/// True while the game in progress runs an active tutorial.
	/// </summary>
	public static bool IsActivated
	{
		get
		{
			ITutorialService tutorialService = TutorialManager.GetService();
			return tutorialService != null && tutorialService.IsActive;
		}
	}

	public bool IsActive { get; set; }

	/// <summary>
	/// The tutorial service of the game in progress, or null when no game is in progress.
	/// </summary>
	public static ITutorialService GetService()
	{
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null || gameService.Game == null || gameService.Game.Services == null)
		{
			return null;
		}
		return gameService.Game.Services.GetService<ITutorialService>();
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<ITutorialService>(this);
	}

	public string GetValue(StaticString key)
	{
		string value;
		this.TryGetValue(key, out value);
		return value;
	}

	public T GetValue<T>(StaticString key)
	{
		return this.GetValue<T>(key, default(T));
	}

	public T GetValue<T>(StaticString key, T defaultValue)
	{
		T value;
		if (this.TryGetValue<T>(key, out value))
		{
			return value;
		}
		return defaultValue;
	}

	public void SetValue<T>(StaticString key, T value)
	{
		if (value == null)
		{
			this.SetValue(key, null);
			return;
		}
		TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
		this.SetValue(key, converter.ConvertToInvariantString(value));
	}

	public void SetValue(StaticString key, string value)
	{
		if (StaticString.IsNullOrEmpty(key))
		{
			throw new ArgumentNullException("key");
		}
		if (value == null)
		{
			this.values.Remove(key);
			return;
		}
		this.values[key] = value;
	}

	public bool TryGetValue(StaticString key, out string value)
	{
		value = null;
		return !StaticString.IsNullOrEmpty(key) && this.values.TryGetValue(key, out value);
	}

	/// <summary>
	/// False when the key holds no value or one that does not convert to T.
	/// </summary>
	public bool TryGetValue<T>(StaticString key, out T value)
	{
		value = default(T);
		string text;
		if (!this.TryGetValue(key, out text))
		{
			return false;
		}
		try
		{
			value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
			return true;
		}
		catch (Exception)
		{
			Diagnostics.LogWarning("The tutorial value '{0}' under '{1}' is not a valid '{2}'.", text, key, typeof(T).Name);
			return false;
		}
	}

	protected override void Releasing()
	{
		base.Releasing();
		this.values.Clear();
		this.IsActive = false;
	}
}
