/*
 * Serves as the common base for hero notifications. LoadEvent resolves the event's entity in the
 * game entity repository and records its GUID only when the entity is a hero unit.
 * FormatDescription resolves that GUID again at display time and inserts the unit design's
 * localized name. The constructor needs a running game, because it fetches the repository from the
 * game's services.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

using Event = Cyrotor.Unity.Event.Event;

public class GuiNotificationHeroBase: GuiNotification
{
    /// <summary>
    /// Repository fetched once at construction and shared with subclasses, which use it to look up
    /// the hero in their own FormatDescription overrides.
    /// </summary>
    protected IGameEntityRepositoryService gameEntityRepositoryService;

    public GuiNotificationHeroBase()
    {
        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
        Diagnostics.Assert(this.gameEntityRepositoryService != null);
    }
    
    
    public GameEntityGUID HeroGuid
    {
        get;
        private set;
    }
    public override string FormatDescription(string baseFormat, IGuiService guiService)
    {
        EventHeroBase e = this.RaisedEvent as EventHeroBase;
        // A HeroGuid of 0 means the last load found no hero, so the text falls back to "Invalid
        // hero". A hero removed since loading is logged and yields an empty string.
        if (e != null && this.HeroGuid != 0)
        {
            IGameEntity entity;
            if (!this.gameEntityRepositoryService.TryGetValue(this.HeroGuid, out entity))
            {
                Diagnostics.LogError("GuiNotificationHeroBase.LoadHero failed because the target game entity is not valid.");
                return string.Empty;
            }

            if (!(entity is Unit))
            {
                Diagnostics.LogError("GuiNotificationHeroBase.LoadHero failed because the target game entity is not a unit.");
                return string.Empty;
            }

            Unit unit = entity as Unit;

            return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), unit.UnitDesign.LocalizedName);
        }
        else
        {
            return "Invalid hero";
        }
    }
  
    public override bool LoadEvent(Event notification)
    {
        if (notification is EventHeroBase)
        {
            // Cleared first, so a failed or non-hero load cannot leave an earlier hero's GUID
            // behind.
            this.HeroGuid = (GameEntityGUID)0UL;
    
            EventHeroBase eventHero = (notification as EventHeroBase);
            IGameEntity entity;
            if (!this.gameEntityRepositoryService.TryGetValue(eventHero.GameEntityGUID, out entity))
            {
                Diagnostics.LogError("GuiNotificationHeroBase.LoadHero failed because the target game entity is not valid.");
                return false;
            }
    
            if (!(entity is Unit))
            {
                Diagnostics.LogError("GuiNotificationHeroBase.LoadHero failed because the target game entity is not a unit.");
                return false;
            }
    
            Unit unit = entity as Unit;
            UnitProfile unitProfile = (unit.UnitDesign as UnitProfile);
            // A unit that is not a hero keeps HeroGuid at 0, but the event is still passed to the
            // base loader. Its description will then read "Invalid hero".
            if (unitProfile != null && unitProfile.IsHero)
            {
                this.HeroGuid = eventHero.GameEntityGUID;
            }
    
            return base.LoadEvent(notification);
        }
    
        return false;
    }
}
