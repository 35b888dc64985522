/*
 * Defines the shared base for spy actions run from an infiltrated garrison: deciding whether an
 * action may run, pricing it, paying for it, rewarding the spy and reporting the outcome. Static
 * helpers take an empire and an IOrderByInfiltration. They look the action up by name in the
 * InfiltrationAction database and build an InterpreterContext around the spy hero found on the
 * target garrison. Cost computation writes its result into the static Context.ConstructionCosts,
 * which both ComputeConstructionCost overloads and CheckCosts then read, so that value belongs to
 * whichever computation ran last. Subclasses override Execute to post their own order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Path;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public abstract class InfiltrationAction : ConstructibleElement
{
	/// <summary>
	/// When true, CanExecute also runs CheckCosts and fails with the cannot-afford flag; the
	/// constructor sets it to false.
	/// </summary>
	[XmlIgnore]
	public bool CheckCostsAlongWithExecution { get; set; }

	[XmlAttribute]
	public string FirstName { get; set; }

	[XmlIgnore]
	public string GUIPrefabAssetPath { get; protected set; }

	[XmlAttribute]
	public int Level { get; set; }

	/// <summary>
	/// The constructor sets this to -1.
	/// </summary>
	[XmlAttribute]
	public int Senority { get; set; }

    /// <summary>
    /// When set, a Success anti-spy result makes TryNotifyInfiltrationActionResult report only to
    /// the acting empire.
    /// </summary>
    [XmlAttribute]
    public bool DontNotifyWhenSpyUnnoticed
    {
        get;
        set;
    }

    /// <summary>
    /// Prices the order's action for the spy on the target garrison and stores the result on the
    /// order. Pass a non-null affordable to also request an affordability check; a null one is left
    /// untouched. An unknown action name or a missing database leaves InfiltrationCosts null.
    /// </summary>
    public static void ComputeConstructionCost(Empire empire, IOrderByInfiltration order, ref bool? affordable)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		if (order == null)
		{
			return;
		}
		// Cleared first so every early return leaves the order with no costs rather than stale
		// ones.
		order.InfiltrationCosts = null;
		IDatabase<InfiltrationAction> database = Databases.GetDatabase<InfiltrationAction>(false);
		InfiltrationAction action;
		if ((database == null) || !database.TryGetValue(order.InfiltrationActionName, out action))
		{
			return;
		}
		InterpreterContext context = null;
		// CreateContext gives null when no spy is found on the garrison; the instance
		// ComputeConstructionCost then sets Context.ConstructionCosts to null.
		context = CreateContext(empire, order.InfiltratedCityGUID);
		action.ComputeConstructionCost(context);
		// Read straight after the computation because the static Context is overwritten by the
		// next one.
		order.InfiltrationCosts = Context.ConstructionCosts;
		if ((order.InfiltrationCosts != null) && affordable.HasValue)
		{
			// CheckCosts recomputes the costs into Context, but the array already stored on the
			// order is kept.
			affordable = new bool?(action.CheckCosts(context));
		}
	}

	/// <summary>
	/// Builds the interpreter context used by prerequisites and cost formulas. The spy hero's unit
	/// is the root object, and the target entity and acting empire are registered as
	/// InfiltratedCity and InfiltratingEmpire. Returns null if the game, the entity repository, the
	/// entity or a spy on it is missing.
	/// </summary>
	public static InterpreterContext CreateContext(Empire empire, GameEntityGUID infiltratedCityGUID)
	{
		InterpreterContext context = null;
		IGameService service = Services.GetService<IGameService>();
		if ((service != null) && (service.Game != null))
		{
			IGameEntity entity;
			IGameEntityRepositoryService gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
			if ((gameEntityRepositoryService != null) && gameEntityRepositoryService.TryGetValue(infiltratedCityGUID, out entity))
			{
				Unit spyHero;
				InfiltrationProcessus.InfiltrationState infiltrationState;
				DepartmentOfIntelligence agency = empire.GetAgency<DepartmentOfIntelligence>();
				// The entity is cast to IGarrison here, so the GUID must name a garrison.
				if ((agency != null) && agency.TryGetSpyOnGarrison((IGarrison) entity, out spyHero, out infiltrationState))
				{
					context = new InterpreterContext(spyHero);
					context.Register("InfiltratedCity", entity);
					context.Register("InfiltratingEmpire", empire);
				}
			}
		}
		return context;
	}

	/// <summary>
	/// Reports an order's result to one empire, so it is called once for each empire to notify.
	/// Returns true only when an event was sent.
	/// </summary>
	public static bool TryNotifyInfiltrationActionResult(Empire notifiedEmpire, Empire actingEmpire, IOrderByInfiltration order)
	{
		DepartmentOfIntelligence agency;
		if (notifiedEmpire == null)
		{
			throw new ArgumentNullException("notifiedEmpire");
		}
		if (actingEmpire == null)
		{
			throw new ArgumentNullException("actingEmpire");
		}
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}

	    agency = actingEmpire.GetAgency<DepartmentOfIntelligence>();
	    if (agency == null)
	    {
	        return false;
	    }

	    // The acting empire's spied garrison matching the target supplies both the target empire
	    // and the action counter.
	    SpiedGarrison spiedGarrison = agency.SpiedGarrisons.Find(garrison => garrison.GUID == order.InfiltratedCityGUID);
	    if (spiedGarrison == null)
	    {
	        Diagnostics.LogError("Failed getting concerned hero.");
	        return false;
	    }

	    // Counted only on the call that notifies the garrison's owner, and before any of the later
	    // checks can return false.
	    if (spiedGarrison.Empire.Index == notifiedEmpire.Index)
	    {
	        spiedGarrison.ActionInfiltrationCount++;
	    }

	    IDatabase<InfiltrationAction> database = Databases.GetDatabase<InfiltrationAction>(false);
	    if (database == null)
	    {
	        return false;
	    }

	    InfiltrationAction infiltrationAction;
	    if (!database.TryGetValue(order.InfiltrationActionName, out infiltrationAction))
	    {
	        return false;
	    }

	    Diagnostics.Assert(infiltrationAction != null);
	    // With this flag set, a Success anti-spy result suppresses the target's event; other
	    // results fall through to the default path.
	    if (infiltrationAction.DontNotifyWhenSpyUnnoticed)
	    {
            if (order.AntiSpyResult == DepartmentOfIntelligence.AntiSpyResult.Success)
	        {
	            // Only the acting empire gets notified.
                if (actingEmpire.Index == notifiedEmpire.Index)
	            {
                    IEventService actingEmpireEventService = Services.GetService<IEventService>();
                    if (actingEmpireEventService == null)
                    {
                        return false;
                    }

                    infiltrationAction.Notify(actingEmpireEventService, notifiedEmpire, actingEmpire, order);
	                return true;
	            }

                // Do not notify the other empire.
	            return false;
	        }
	    }

	    // Notify actor AND target. (Default)
        IEventService eventService = Services.GetService<IEventService>();
	    if (eventService == null)
	    {
	        return false;
	    }

	    infiltrationAction.Notify(eventService, notifiedEmpire, actingEmpire, order);
	    return true;
	}

	/// <summary>
	/// Empties the infiltration stock the acting empire holds on the target garrison by
	/// transferring its negated value; for example, a stock of 40 is moved by -40 to reach 0.
	/// Returns false if the intelligence agency or the stock is missing or the transfer fails.
	/// </summary>
	public static bool TryTransferLevelCost(Empire empire, IOrderByInfiltration order)
	{
		DepartmentOfIntelligence agency = empire.GetAgency<DepartmentOfIntelligence>();
		if (agency != null)
		{
			float infiltrationStock;
			if (agency.TryGetInfiltrationStockValue(order.InfiltratedCityGUID, out infiltrationStock))
			{
				return agency.TryTransferInfiltrationStock(order.InfiltratedCityGUID, -infiltrationStock);
			}
		}
		return false;
	}

	/// <summary>
	/// Pays the costs stored on the order by ComputeConstructionCost from the spy hero's simulation
	/// object. No costs, or no treasury, count as success.
	/// </summary>
	public static bool TryTransferResources(Empire empire, IOrderByInfiltration order)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		if ((order == null) || (order.InfiltrationCosts == null) || (order.InfiltrationCosts.Length <= 0))
		{
			return true;
		}
		DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
		if (agency != null)
		{
			InterpreterContext context = null;
			context = CreateContext(empire, order.InfiltratedCityGUID);
			bool allTransferred = true;
			for (int i = 0; i < order.InfiltrationCosts.Length; i++)
			{
				if (order.InfiltrationCosts[i] != null)
				{
					// Costs are withdrawn as negative transfers. Because '&=' keeps going after a
					// failure, later costs are still attempted, and the result is false if any
					// transfer failed.
					allTransferred &= agency.TryTransferResources(context.SimulationObject, order.InfiltrationCosts[i].ResourceName, -order.InfiltrationCosts[i].Value);
				}
			}
			return allTransferred;
		}
		return true;
	}

	/// <summary>
	/// Grants the action's positive ExperienceReward to the spy on the target and adds the action's
	/// seniority to the matching spied garrison; a zero or negative reward skips both.
	/// </summary>
	public static void ApplyExperienceReward(Empire empire, IOrderByInfiltration order)
	{
		InfiltrationAction action;
		IDatabase<InfiltrationAction> database = Databases.GetDatabase<InfiltrationAction>(false);
		if ((database != null) && database.TryGetValue(order.InfiltrationActionName, out action))
		{
			float experienceReward = action.ExperienceReward;
			if (experienceReward > 0)
			{
				Unit unit;
				InfiltrationProcessus.InfiltrationState spyState;
				DepartmentOfIntelligence agency = empire.GetAgency<DepartmentOfIntelligence>();
				if (agency != null)
				{
					if (agency.TryGetSpyOnGarrison(order.InfiltratedCityGUID, out unit, out spyState))
					{
						unit.GainXp(experienceReward, false, true);
					}
					for (int i = 0; i < agency.SpiedGarrisons.Count; i++)
					{
						if (agency.SpiedGarrisons[i].GUID == order.InfiltratedCityGUID)
						{
							float seniority = agency.SpiedGarrisons[i].GetPropertyValue(SimulationProperties.Seniority);
							float actionSeniority = DepartmentOfIntelligence.ComputeInfiltrationActionSeniority(empire, unit, action);
							// The new base value is the current property value plus the action's
							// seniority; Refresh(false) then recomputes the garrison's properties.
							agency.SpiedGarrisons[i].SetPropertyBaseValue(SimulationProperties.Seniority, seniority + actionSeniority);
							agency.SpiedGarrisons[i].Refresh(false);
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns false and adds flags when the action cannot run. Hidden failures (spy not
	/// infiltrated, or any prerequisite unmet) stop before costs are checked, and costs are checked
	/// only when CheckCostsAlongWithExecution is set. failureFlags must be non-null here.
	/// </summary>
	public virtual bool CanExecute(InterpreterContext context, ref List<StaticString> failureFlags, params object[] parameters)
	{
		if ((context == null) || (context.SimulationObject == null))
		{
			failureFlags.Add(NoCanDoWhileSystemError);
			return false;
		}

	    // If the hero is not infiltrated, the action is hidden.
	    if ((HeroInfiltratedPrerequisite != null) && !HeroInfiltratedPrerequisite.Check(context))
	    {
	        failureFlags.AddOnce(NoCanDoWhileHidden);
	    }

	    // Registered before prerequisites so their formulas can read the action's level.
	    context.Register("ActionLevel", Level);

        // Check prerequisites.
	    if (!CheckPrerequisites(context, ref failureFlags))
	    {
	        failureFlags.AddOnce(NoCanDoWhileHidden);
	    }

	    // If we add the hidden reason, no need for any other check at this point.
		if (failureFlags.Contains(NoCanDoWhileHidden))
		{
			return false;
		}

		// Check costs only if requested.
		if (CheckCostsAlongWithExecution && !CheckCosts(context))
		{
			failureFlags.AddOnce(NoCanDoWhileCannotAffordCosts);
			return false;
		}

		return true;
	}

	public virtual bool CanAfford(InterpreterContext context)
	{
		return CheckCosts(context);
	}

	/// <summary>
	/// Sums only the instant costs, grouped by resource name, into Context.ConstructionCosts. For
	/// example, instant costs A 10 and A 5 plus a non-instant B 3 give [A 15]. A null context or no
	/// costs leave it null.
	/// </summary>
	public void ComputeConstructionCost(InterpreterContext context)
	{
		Context.ConstructionCosts = null;
		if ((context != null) && ((this.Costs != null) && (this.Costs.Length > 0)))
		{
			List<ConstructionCost> list = new List<ConstructionCost>();
			foreach (IConstructionCost cost in Enumerable.Where<IConstructionCost>(this.Costs, constructionCost=>constructionCost.Instant == true))
			{
				// Looks for an earlier entry of the same resource so duplicate cost lines add up
				// instead of appearing twice.
				ConstructionCost item = Enumerable.FirstOrDefault<ConstructionCost>(list, cons => cons.ResourceName == cost.ResourceName);
				if (item == null)
				{
					item = new ConstructionCost(cost.ResourceName, 0f, true, false);
					list.Add(item);
				}
				item.Value += cost.GetValue(context);
			}
			Context.ConstructionCosts = list.ToArray();
		}
	}

	/// <summary>
	/// The base implementation posts nothing; subclasses post their order and return true.
	/// </summary>
	public virtual bool Execute(City infiltratedCity, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		return false;
	}

	/// <summary>
	/// Convenience overload that discards the ticket and registers no raise handler.
	/// </summary>
	public bool Execute(City infiltratedCity, PlayerController playerController, params object[] parameters)
	{
		Ticket ticket;
		return this.Execute(infiltratedCity, playerController, out ticket, null, parameters);
	}

	/// <summary>
	/// Checks every prerequisite without stopping at the first failure, so the flags of all failed
	/// ones are collected; a null failureFlags only skips flag collection.
	/// </summary>
	protected virtual bool CheckPrerequisites(InterpreterContext context, ref List<StaticString> failureFlags)
	{
		if ((this.Prerequisites == null) || (this.Prerequisites.Length == 0))
		{
			return true;
		}
		bool prerequisitesMet = true;
		for (int i = 0; i < this.Prerequisites.Length; i++)
		{
			if (!this.Prerequisites[i].Check(context))
			{
				if ((failureFlags != null) && ((this.Prerequisites[i].Flags != null) && (this.Prerequisites[i].Flags.Length > 0)))
				{
					for (int j = 0; j < this.Prerequisites[i].Flags.Length; j++)
					{
						failureFlags.AddOnce(this.Prerequisites[i].Flags[j]);
					}
				}
				prerequisitesMet = false;
			}
		}
		return prerequisitesMet;
	}

	/// <summary>
	/// Recomputes the costs, then compares each one with the stock held where its resource lives.
	/// Costs whose resource has no definition or no location definitions are not checked, and
	/// having no costs at all counts as affordable.
	/// </summary>
	protected virtual bool CheckCosts(Cyrotor.Unity.Simulation.Advanced.InterpreterContext context)
	{
		this.ComputeConstructionCost(context);
		if ((InfiltrationAction.Context.ConstructionCosts == null) || (InfiltrationAction.Context.ConstructionCosts.Length == 0))
		{
			return true;
		}
		if ((context == null) || (context.SimulationObject == null))
		{
			return false;
		}
		
		IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
		for (int i = 0; i < InfiltrationAction.Context.ConstructionCosts.Length; i++)
		{
			float costValue = InfiltrationAction.Context.ConstructionCosts[i].GetValue();
			StaticString resourceName = InfiltrationAction.Context.ConstructionCosts[i].ResourceName;
			ResourceDefinition resource;
			ResourceLocationDefinition locationDefinition;
			if (((database.TryGetValue(resourceName, out resource) && (resource.ResourceLocationDefinitions != null)) && (resource.ResourceLocationDefinitions.Length > 0)))
			{
				SimulationObject objectForWhichResourcesAreTransfered = null;
				SimulationObject singleLocationObject = null;
				StaticString resourceStockPropertyName = StaticString.Empty;
				for (int j = 0; j < resource.ResourceLocationDefinitions.Length; j++)
				{
					locationDefinition = resource.ResourceLocationDefinitions[j];
					if ((locationDefinition != null) && (locationDefinition.LocationPath != null))
					{
						// Location paths are evaluated from the root of the hero's simulation
						// object chain.
						var contextObject = context.SimulationObject;
						while (contextObject.Parent != null)
						{
							contextObject = contextObject.Parent;
						}
						SimulationObject[] locationObjects = locationDefinition.LocationPath.GetValidatedObjects(contextObject, PathNavigatorSemantic.Default);
						if ((locationObjects == null) || (locationObjects.Length == 0))
						{
							continue;
						}
						// The first path yielding exactly one object becomes the fallback stock
						// holder; if that object is the hero itself, it is used at once.
						if ((locationObjects.Length == 1) && (singleLocationObject == null))
						{
							singleLocationObject = locationObjects[0];
							resourceStockPropertyName = locationDefinition.ResourceStockPropertyName;
							if (singleLocationObject == context.SimulationObject)
							{
								objectForWhichResourcesAreTransfered = context.SimulationObject;
								break;
							}
						}
						else if (Enumerable.Contains<SimulationObject>(locationObjects, context.SimulationObject))
						{
							// A path yielding several objects counts only when the hero is among
							// them; its stock property name then replaces the fallback's.
							objectForWhichResourcesAreTransfered = context.SimulationObject;
							resourceStockPropertyName = locationDefinition.ResourceStockPropertyName;
							break;
						}
					}
				}
				// For example, one path resolving to a single empire object and another to several
				// units without the hero leave the empire object as the holder.
				if ((objectForWhichResourcesAreTransfered == null) && (singleLocationObject != null))
				{
					objectForWhichResourcesAreTransfered = singleLocationObject;
				}
				// With no holder or no stock property name, the cost is not checked.
				if ((objectForWhichResourcesAreTransfered != null) && !StaticString.IsNullOrEmpty(resourceStockPropertyName))
				{
					float resourceStock = objectForWhichResourcesAreTransfered.GetPropertyValue(resourceStockPropertyName);
					// Any single cost above its stock makes the whole check fail.
					if (resourceStock < costValue)
					{
						return false;
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Sends one EventInfiltrationActionResult; resource transfer orders also carry their Amount.
	/// </summary>
	protected virtual void Notify(IEventService eventService, Empire notifiedEmpire, Empire actingEmpire, IOrderByInfiltration order)
	{
		Diagnostics.Assert(eventService != null);
		Diagnostics.Assert(notifiedEmpire != null);
		Diagnostics.Assert(actingEmpire != null);
		if (eventService != null)
		{
			EventInfiltrationActionResult message = null;
			if (order is OrderTransferResourcesByInfiltration)
			{
				message = new EventInfiltrationActionResult(notifiedEmpire, actingEmpire, this, order.InfiltratedCityGUID, order.AntiSpyResult, ((OrderTransferResourcesByInfiltration)order).Amount);
			}
			else
			{
				message = new EventInfiltrationActionResult(notifiedEmpire, actingEmpire, this, order.InfiltratedCityGUID, order.AntiSpyResult);
			}
			if (message != null)
			{
				eventService.Notify(message);
			}
		}
	}

	public static readonly string ReadonlyCategory = "InfiltrationAction";
	/// <summary>
	/// Failure flags added by CanExecute and its overrides.
	/// </summary>
	public static readonly StaticString NoCanDoWhileSystemError = "InfiltrationActionSystemError";
	public static readonly StaticString NoCanDoWhileHidden = "InfiltrationActionHidden";
	public static readonly StaticString NoCanDoWhileCannotAffordCosts = "InfiltrationActionCannotAfford";
	public static readonly StaticString NoCanDoWithoutInfiltratedSpy = "InfiltrationActionNoSpy";

    /// <summary>
    /// Shared prerequisite checked in CanExecute; when it fails, the action is flagged as hidden.
    /// </summary>
    public static PathPrerequisite HeroInfiltratedPrerequisite = new PathPrerequisite("./SpiedGarrison", false, new string[] { "Prerequisites" });

	public InfiltrationAction()
	{
		this.Category = ReadonlyCategory;
		this.CheckCostsAlongWithExecution = false;
		this.DontNotifyWhenSpyUnnoticed = false;
		this.Senority = -1;
	}

	/// <summary>
	/// Shared static slot for the last computed costs. It is not tied to one action or order, so
	/// read it right after computing.
	/// </summary>
	public static class Context
	{
		public static ConstructionCost[] ConstructionCosts { get; set; }
	}
}
