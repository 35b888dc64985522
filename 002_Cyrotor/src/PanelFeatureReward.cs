/*
 * Holds the label and icon references of a reward panel feature and a single-space separator
 * constant; it declares no behaviour of its own.
 */
using Cyrotor;
using static Cyrotor.String;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Xml.Serialization;

public class PanelFeatureReward : GuiPanelFeature
{
    public const string Separator = " ";
    public AgePrimitiveLabel RewardTitle;
    public AgePrimitiveLabel RewardName;
    public AgePrimitiveImage RewardCategoryIcon;
}
