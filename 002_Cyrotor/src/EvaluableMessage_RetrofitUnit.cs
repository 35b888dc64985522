/*
 * Carries only a unit GUID in ElementGuid, on the Empire layer with a timeout of 1 and the
 * military account.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class EvaluableMessage_RetrofitUnit : EvaluableMessage
{
    public EvaluableMessage_RetrofitUnit() : base(BlackboardLayerID.Empire, 1, AILayer_AccountManager.MilitaryAccountName)
    {
    }

    public EvaluableMessage_RetrofitUnit(GameEntityGUID guid) : this()
    {
        base.ElementGuid = guid;
    }
}
