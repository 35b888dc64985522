/*
 * Presents a hero unit to the GUI by extending GuiUnit with hero upkeep, injury recovery, lock and
 * infiltration turn counts, and text and icons for the hero's current state. GuiElement lookups go
 * through guiPanelHelper, and each property caches its result in a field that is excluded from XML
 * serialization. ComputeLocalized is the entry point for state display. It picks an element for
 * each HeroStateType, choosing the assignment element from the kind of garrison holding the unit.
 * For the Normal state it then fills the garrison name into the localized title.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Graphics.Texture;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class GuiHero : GuiUnit
{
/// <summary>
/// States that ComputeLocalized can show. Poisoned and Normal both fall through to the
/// garrison-based assignment element; only Normal gets the garrison-name substitution.
/// </summary>
public enum HeroStateType
{
		Infiltration,
		Prisoner,
		Captured,
		Poisoned,
		Normal
}

public const string HeroAssignmentNoneName = "HeroAssignmentNone";

public const string HeroAssignmentCityName = "HeroAssignmentCity";

public const string HeroAssignmentArmyName = "HeroAssignmentArmy";

public const string HeroAssignmentSpyName = "HeroAssignmentSpy";

public const string HeroInfiltrationName = "HeroInfiltration";

public const string HeroCapturedName = "HeroCaptured";

public const string HeroPrisonerName = "HeroPrisoner";

/// <summary>
/// The fields below are lazily filled caches for the matching properties. They stay null until a
/// property first reads them.
/// </summary>
[Cyrotor.Xml.Serialization.XmlSerializerIgnore]

protected global::Cyrotor.Unity.Gui.GuiElement affinityGuiElement;

[Cyrotor.Xml.Serialization.XmlSerializerIgnore]

protected global::Cyrotor.Unity.Gui.GuiElement heroAssignmentNoneGuiElement;

[Cyrotor.Xml.Serialization.XmlSerializerIgnore]

protected global::Cyrotor.Unity.Gui.GuiElement heroAssignmentCityGuiElement;

[Cyrotor.Xml.Serialization.XmlSerializerIgnore]

protected global::Cyrotor.Unity.Gui.GuiElement heroAssignmentArmyGuiElement;

[Cyrotor.Xml.Serialization.XmlSerializerIgnore]

protected global::Cyrotor.Unity.Gui.GuiElement heroAssignmentSpyGuiElement;

[Cyrotor.Xml.Serialization.XmlSerializerIgnore]

protected global::Cyrotor.Unity.Gui.GuiElement heroInfiltrationGuiElement;

[Cyrotor.Xml.Serialization.XmlSerializerIgnore]

protected global::Cyrotor.Unity.Gui.GuiElement heroCapturedGuiElement;

[Cyrotor.Xml.Serialization.XmlSerializerIgnore]

protected global::Cyrotor.Unity.Gui.GuiElement heroPrisonerGuiElement;

[Cyrotor.Xml.Serialization.XmlSerializerIgnore]

protected global::Cyrotor.Unity.Gui.GuiElement heroAssignementJailGuiElement;

[Cyrotor.Xml.Serialization.XmlSerializerIgnore]

private global::Cyrotor.Unity.Gui.GuiElement profileGuiElement;

/// <summary>
/// Serialized through StaticStringConverter at the leaf location. The initializer supplies four
/// default names.
/// </summary>
[XmlSerializableTypeConverter(typeof(StaticStringConverter))]

[XmlSerializableCollectionLocation(StaticString.XmlSerializationLocation.Leaf)]

public StaticString[] HealthLevelNames = new StaticString[] { (StaticString)"HeroHealthFine", (StaticString)"HeroHealthWounded", (StaticString)"HeroHealthCritical", (StaticString)"HeroHealthPoisoned" };

/// <summary>
/// Builds from a live unit, with an optional simulation object passed on to the base class as an
/// override.
/// </summary>
public GuiHero(Unit hero, SimulationObject simulationObjectOverride = null) : base(hero,simulationObjectOverride)
{
}

/// <summary>
/// Builds from unit snapshots instead of a live unit. All setup is left to the base class.
/// </summary>
public GuiHero(List<UnitSnapShot> unitSnapshots) : base(unitSnapshots)
{
}

public override StaticString Category
{
get {
// The same category is returned for every hero, whatever its design.
return (StaticString)global::UnitProfile.ReadOnlyCategory;
}
}

public override string FormattedUpkeep
{
get {
// Reads the HeroUpkeep property of the unit and formats it with the base class's FormatUpkeep.
return FormatUpkeep(this.Unit.GetPropertyValue(SimulationProperties.HeroUpkeep));
}
}

public string AffinityTitle
{
get {
if (null != this.AffinityGuiElement)
{
return this.AffinityGuiElement.Title;
}
return string.Empty;
}
}

public string AffinityDescription
{
get {
if (null != this.AffinityGuiElement)
{
return this.AffinityGuiElement.Description;
}
return string.Empty;
}
}

public int TurnsBeforRecovery
{
get {
// Combines the current injury amount with the per-turn recovery. For example, 10 injury at 3 per
// turn gives 3.33, rounded to 3 turns.
return GuiHero.ComputeTurnsBeforRecovery(this.GetPropertyValue(SimulationProperties.CurrentInjuredValue), this.GetPropertyValue(SimulationProperties.InjuredRecoveryPerTurn));
}
}

public bool IsInjured
{
get {
// Strictly positive: an injury value of exactly 0 counts as healthy.
return this.GetPropertyValue(SimulationProperties.CurrentInjuredValue) > 0f;
}
}

public int LockedTurnsRemaining
{
get {
if (null != this.Unit)
{
// Returns 0 when there is no Unit rather than asking DepartmentOfEducation.
return DepartmentOfEducation.LockedRemainingTurns(this.Unit);
}
return 0;
}
}

public int InfiltrationTurnsRemaining
{
get {
if (null != this.Unit)
{
return DepartmentOfIntelligence.InfiltrationRemainingTurns(this.Unit);
}
return 0;
}
}

public UnitProfile UnitProfile
{
get {
// An "as" cast, so this is null when UnitDesign is not a UnitProfile. ProfileGuiElement
// dereferences it without a check.
return this.UnitDesign as UnitProfile;
}
}

protected global::Cyrotor.Unity.Gui.GuiElement ProfileGuiElement
{
get {
// The lookup runs only while the cached field is null. A failed lookup logs a warning and returns
// whatever the out parameter left in the field, so later reads try again if that is null.
if (this.profileGuiElement == null && !this.guiPanelHelper.TryGetGuiElement(this.UnitProfile.ProfileGuiElementName, out this.profileGuiElement))
{
Diagnostics.LogWarning("Cannot find a GuiElement for the unit class {0}", new object[]
{
this.UnitProfile.ProfileGuiElementName
});
}
return this.profileGuiElement;
}
}

protected global::Cyrotor.Unity.Gui.GuiElement AffinityGuiElement
{
get {
// Without a Unit there is no descriptor to read, so null is returned and nothing is cached.
if (null != this.Unit)
{
if (this.affinityGuiElement == null)
{
// The affinity element is named after the unit's descriptor of type "Affinity", so each hero may
// resolve a different element.
StaticString staticString = this.Unit.GetDescriptorNameFromType((StaticString)"Affinity");
if (!this.guiPanelHelper.TryGetGuiElement(staticString, out this.affinityGuiElement))
{
Diagnostics.LogWarning("Cannot find a GuiElement for the affinity {0}", new object[]
{
staticString
});
}
}
return this.affinityGuiElement;
}
return null;
}
}

protected global::Cyrotor.Unity.Gui.GuiElement HeroAssignmentNoneGuiElement
{
get {
// This property and the assignment, infiltration, captured and prisoner properties below repeat
// the same pattern. Each caches the element named by its constant and logs a warning when the
// element cannot be found.
if (this.heroAssignmentNoneGuiElement == null && !this.guiPanelHelper.TryGetGuiElement((StaticString)GuiHero.HeroAssignmentNoneName, out this.heroAssignmentNoneGuiElement))
{
Diagnostics.LogWarning("Cannot find a GuiElement for the hero assignment {0}", new object[]
{
GuiHero.HeroAssignmentNoneName
});
}
return this.heroAssignmentNoneGuiElement;
}
}

protected global::Cyrotor.Unity.Gui.GuiElement HeroAssignmentCityGuiElement
{
get {
if (this.heroAssignmentCityGuiElement == null && !this.guiPanelHelper.TryGetGuiElement((StaticString)GuiHero.HeroAssignmentCityName, out this.heroAssignmentCityGuiElement))
{
Diagnostics.LogWarning("Cannot find a GuiElement for the hero assignment {0}", new object[]
{
GuiHero.HeroAssignmentCityName
});
}
return this.heroAssignmentCityGuiElement;
}
}

protected global::Cyrotor.Unity.Gui.GuiElement HeroAssignmentArmyGuiElement
{
get {
if (this.heroAssignmentArmyGuiElement == null && !this.guiPanelHelper.TryGetGuiElement((StaticString)GuiHero.HeroAssignmentArmyName, out this.heroAssignmentArmyGuiElement))
{
Diagnostics.LogWarning("Cannot find a GuiElement for the hero assignment {0}", new object[]
{
GuiHero.HeroAssignmentArmyName
});
}
return this.heroAssignmentArmyGuiElement;
}
}

protected global::Cyrotor.Unity.Gui.GuiElement HeroAssignmentSpyGuiElement
{
get {
if (this.heroAssignmentSpyGuiElement == null && !this.guiPanelHelper.TryGetGuiElement((StaticString)GuiHero.HeroAssignmentSpyName, out this.heroAssignmentSpyGuiElement))
{
Diagnostics.LogWarning("Cannot find a GuiElement for the hero assignment {0}", new object[]
{
GuiHero.HeroAssignmentSpyName
});
}
return this.heroAssignmentSpyGuiElement;
}
}

protected global::Cyrotor.Unity.Gui.GuiElement HeroInfiltrationGuiElement
{
get {
if (this.heroInfiltrationGuiElement == null && !this.guiPanelHelper.TryGetGuiElement((StaticString)GuiHero.HeroInfiltrationName, out this.heroInfiltrationGuiElement))
{
Diagnostics.LogWarning("Cannot find a GuiElement for the hero infiltration {0}", new object[]
{
GuiHero.HeroInfiltrationName
});
}
return this.heroInfiltrationGuiElement;
}
}

protected global::Cyrotor.Unity.Gui.GuiElement HeroCapturedGuiElement
{
get {
if (this.heroCapturedGuiElement == null && !this.guiPanelHelper.TryGetGuiElement((StaticString)GuiHero.HeroCapturedName, out this.heroCapturedGuiElement))
{
Diagnostics.LogWarning("Cannot find a GuiElement for the hero captured {0}", new object[]
{
GuiHero.HeroCapturedName
});
}
return this.heroCapturedGuiElement;
}
}

protected global::Cyrotor.Unity.Gui.GuiElement HeroPrisonerGuiElement
{
get {
if (this.heroPrisonerGuiElement == null && !this.guiPanelHelper.TryGetGuiElement((StaticString)GuiHero.HeroPrisonerName, out this.heroPrisonerGuiElement))
{
Diagnostics.LogWarning("Cannot find a GuiElement for the hero prisoner {0}", new object[]
{
GuiHero.HeroPrisonerName
});
}
return this.heroPrisonerGuiElement;
}
}

protected override string InternalName
{
get {
return "Hero";
}
}

public static int ComputeTurnsBeforRecovery(float currentInjuredValue, float injuredRecoveryPerTurn)
{
// Returns int.MaxValue when recovery per turn is zero, meaning the hero never recovers, instead of
// dividing by zero. Negative inputs are not guarded and can give negative turn counts.
if (injuredRecoveryPerTurn == 0f)
{
return int.MaxValue;
}
return Mathf.RoundToInt(currentInjuredValue / injuredRecoveryPerTurn);
}

public bool IsCaptured(Empire owner)
{
// Services are resolved on each call, so a running game with a player controller service is
// required.
IGameService gameService = Services.GetService<IGameService>();
IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
// Captured and IsPrisoner share the DepartmentOfEducation check. They differ only in whether the
// active player's empire is the given owner (captured) or some other empire (prisoner).
return DepartmentOfEducation.IsCaptured(this.Unit) && playerControllerRepositoryService.ActivePlayerController.Empire == owner;
}

public bool IsPrisoner(Empire owner)
{
IGameService gameService = Services.GetService<IGameService>();
IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
return DepartmentOfEducation.IsCaptured(this.Unit) && playerControllerRepositoryService.ActivePlayerController.Empire != owner;
}

public override bool TryGetTextureFromIcon(StaticString size, out Texture2D texture)
{
// The hero's icon comes from its profile element, not from the affinity or state elements.
return this.guiPanelHelper.TryGetTextureFromIcon(this.ProfileGuiElement, size, out texture);
}

public void ComputeLocalized(HeroStateType state, out string title, out string description, out Texture2D texture)
{
// The outputs start empty, so callers get empty strings and a null texture when there is no Unit
// or no element is found.
title = string.Empty;
description = string.Empty;
texture = null;
if (this.Unit != null)
{
global::Cyrotor.Unity.Gui.GuiElement guiElement = null;
if (state == HeroStateType.Captured)
{
guiElement = this.GetHeroCapturedGuiElement();
}
else if (state == HeroStateType.Prisoner)
{
guiElement = this.GetHeroPrisonerGuiElement();
}
else if (state == HeroStateType.Infiltration)
{
guiElement = this.GetHeroInfiltrationGuiElement();
}
else
{
// Poisoned and Normal both reach this branch.
guiElement = this.GetHeroAssignmentGuiElement();
}
if (guiElement != null)
{
title = guiElement.Title;
description = guiElement.Description;
// The icon is always requested at the small size, and the boolean result is ignored, so the
// texture may stay null.
this.guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture);
}
// Substitution happens only for Normal. In every other state, and when the garrison matches none
// of the three types, title is returned as read from the element without passing through
// AgeLocalizer.
if (state == HeroStateType.Normal)
{
if (this.Unit.Garrison is City)
{
// The title is localized first, then the placeholder is replaced, so the placeholder must appear
// in the localized text.
title = AgeLocalizer.Instance.LocalizeString(title).Replace("$City", ((City)this.Unit.Garrison).LocalizedName);
}
else if (this.Unit.Garrison is Army)
{
title = AgeLocalizer.Instance.LocalizeString(title).Replace("$Army", ((Army)this.Unit.Garrison).LocalizedName);
}
else if (this.Unit.Garrison is SpiedGarrison)
{
title = AgeLocalizer.Instance.LocalizeString(title).Replace("$Garrison", ((SpiedGarrison)this.Unit.Garrison).LocalizedName);
}
}
}
}

protected global::Cyrotor.Unity.Gui.GuiElement GetHeroAssignmentGuiElement()
{
if (this.Unit != null)
{
// A null garrison means the hero is unassigned.
if (this.Unit.Garrison == null)
{
if (null != this.HeroAssignmentNoneGuiElement)
{
return this.HeroAssignmentNoneGuiElement;
}
}
else if (this.Unit.Garrison is City)
{
if (null != this.HeroAssignmentCityGuiElement)
{
return this.HeroAssignmentCityGuiElement;
}
}
else if (this.Unit.Garrison is Army)
{
if (null != this.HeroAssignmentArmyGuiElement)
{
return this.HeroAssignmentArmyGuiElement;
}
}
else if (this.Unit.Garrison is SpiedGarrison && null != this.HeroAssignmentSpyGuiElement)
{
return this.HeroAssignmentSpyGuiElement;
}
}
// Reached when there is no Unit, when the garrison is of another type, or when the matching
// element could not be found.
return null;
}

protected global::Cyrotor.Unity.Gui.GuiElement GetHeroInfiltrationGuiElement()
{
// This accessor and the two below only forward to the cached properties, giving ComputeLocalized a
// method form for each state.
return this.HeroInfiltrationGuiElement;
}

protected global::Cyrotor.Unity.Gui.GuiElement GetHeroCapturedGuiElement()
{
return this.HeroCapturedGuiElement;
}

protected global::Cyrotor.Unity.Gui.GuiElement GetHeroPrisonerGuiElement()
{
return this.HeroPrisonerGuiElement;
}
}
