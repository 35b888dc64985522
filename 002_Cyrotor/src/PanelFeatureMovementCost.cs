/*
 * Shows the movement cost of the tile named by a tooltip context that is a WorldPosition or an
 * IWorldPositionable. OnLoadGame caches the pathfinding and cursor services, the bonus tint and
 * the label's default tint and panel height. OnShow restores those defaults on every show before
 * recomputing. The ground cost for the active empire is the baseline. With an army cursor, that
 * army's movement capacities set the cost, tinted with the bonus color when it is cheaper.
 * Otherwise, a differing water cost adds a second line and doubles the panel height.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Framework;
using System.Collections;
using UnityEngine;
using Cyrotor.Unity.Xml;

public class PanelFeatureMovementCost : GuiPanelFeature
{
    public const string Separator = " ";
    public AgePrimitiveLabel CostTitle;
    public AgePrimitiveLabel CostValue;

    /// <summary>
    /// Null until OnLoadGame runs; OnUnloadGame clears the pathfinding service again.
    /// </summary>
    private IPathfindingService pathFindingService;
    private ICursorService cursorService;   
    /// <summary>
    /// Keeps its default value when the "AttributeBonus" element is missing or is not an
    /// ExtendedGuiElement.
    /// </summary>
    private XmlColor bonusColor;
    private Color normalColor;
    private float normalHeight;

    public override StaticString InternalName
    {
        get
        {
            return "MovementCost";
        }
        protected set
        {
        }
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.pathFindingService = base.Game.Services.GetService<IPathfindingService>();
        this.cursorService = Services.GetService<ICursorService>();
        GuiElement bonusColorElement;
        if (this.GuiService.GuiPanelHelper.TryGetGuiElement("AttributeBonus", out bonusColorElement))
        {
            ExtendedGuiElement element = bonusColorElement as ExtendedGuiElement;
            if (element != null)
                bonusColor = element.Color;
        }
        normalColor = CostValue.TintColor;
        normalHeight = AgeTransform.Height;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        // A previous show may have tinted the label or enlarged the panel, so tint, text and
        // heights go back to the values cached at load.
        CostValue.TintColor = normalColor;
        CostValue.Text = string.Empty;
        AgeTransform.Height = normalHeight;
        CostValue.AgeTransform.Height = normalHeight;
        WorldPosition worldPosition = WorldPosition.Invalid;
        if (context is WorldPosition)
            worldPosition = (WorldPosition)context;
        else if (context is IWorldPositionable)
            worldPosition = (context as IWorldPositionable).WorldPosition;
        // For an invalid position, or a context of neither type, the label is left empty.
        if (worldPosition.IsValid)
        {
            IPlayerControllerRepositoryService playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
            MajorEmpire referenceEmpire = playerControllerRepositoryService.ActivePlayerController.Empire as MajorEmpire;
            PathfindingMovementCapacity movementCapacity = PathfindingMovementCapacity.Ground;
            // Ground capacity is the baseline cost and is kept when there is no army cursor.
            float movementCost = pathFindingService.GetTileCost(worldPosition, movementCapacity, referenceEmpire);
            string extendedMovementCost = string.Empty;
            string prefixMovementCost = string.Empty;
            if (cursorService.CurrentCursor is ArmyWorldCursor)
            {
                ArmyWorldCursor armyWorldCursor = cursorService.CurrentCursor as ArmyWorldCursor;
                if (armyWorldCursor.Army != null)
                {
                    movementCapacity = armyWorldCursor.Army.GenerateContext().MovementCapacities;
                    float newMovementCost = pathFindingService.GetTileCost(worldPosition, movementCapacity, referenceEmpire);
                    // Only a strictly lower cost gets the bonus tint; an equal or higher cost
                    // keeps the normal color.
                    if (newMovementCost < movementCost)
                        CostValue.TintColor = bonusColor;
                    movementCost = newMovementCost;
                }
            }
            else
            {
                //Only the army from cursor can get the bonus from forest or mountain, we remove this bonus for non army/non owned tiles
                float movementCostForWater = pathFindingService.GetTileCost(worldPosition, PathfindingMovementCapacity.Water, referenceEmpire);
                // When water cost differs from ground cost, both are shown: a prefixed main line
                // and an appended water line. An infinite water cost shows the localized infinity
                // title instead of a number.
                if (movementCostForWater != movementCost)
                {
                    if (float.IsInfinity(movementCostForWater))
                        extendedMovementCost = "\n\\7825\\: " + AgeLocalizer.Instance.LocalizeString("%FeatureInfinityMovementTitle");
                    else
                        extendedMovementCost = string.Format("\n\\7825\\: {0} {1}", GuiFormater.FormatGui(movementCostForWater), GuiService.FormatSymbol(SimulationProperties.Movement));

                    prefixMovementCost = "\\7766\\: ";

                    // A height of 36 fits the two lines, and the HighDefinition factor scales it
                    // on high-definition displays.
                    AgeTransform.Height = 36 * (AgeUtils.HighDefinition == false ? 1 : AgeUtils.HighDefinitionFactor);
                    CostValue.AgeTransform.Height = 36 * (AgeUtils.HighDefinition == false ? 1 : AgeUtils.HighDefinitionFactor);
                }
            }

            // Offsets the value to the right of the title text: the title's width plus three times
            // the title's left margin.
            CostValue.AgeTransform.PixelMarginLeft = this.CostTitle.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(this.CostTitle.Text), false, false) + 3 * CostTitle.AgeTransform.PixelMarginLeft;
            
            // An infinite cost shows the localized infinity title instead of a number.
            if (float.IsInfinity(movementCost))
                this.CostValue.Text = prefixMovementCost + AgeLocalizer.Instance.LocalizeString("%FeatureInfinityMovementTitle");
            else
                this.CostValue.Text = string.Format("{0}{1} {2}", prefixMovementCost, GuiFormater.FormatGui(movementCost), GuiService.FormatSymbol(SimulationProperties.Movement));
            this.CostValue.Text += extendedMovementCost;

            // When value and title share the same top margin, the offset is recomputed with two
            // title margins and the title's ForceCaps setting, replacing the value set above.
            if (CostValue.AgeTransform.PixelMarginTop == CostTitle.AgeTransform.PixelMarginTop)
            {
                CostValue.AgeTransform.PixelMarginLeft = 2 * CostTitle.AgeTransform.PixelMarginLeft + this.CostTitle.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(this.CostTitle.Text), this.CostTitle.ForceCaps);
            }
        }
        yield return base.OnShow(parameters);
    }

    protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
    {
        this.pathFindingService = null;
        base.OnUnloadGame(game);
    }
}
