/*
 * Asks the game server to add or remove a named world effect, optionally for one empire, with a
 * duration and a silent flag. Pack writes the base fields, then the name, the add flag, the empire
 * index, the duration and the silent flag. Unpack reads them back in exactly that order, so
 * changing only one side shifts every later field.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderQuestWorldEffect : Order
{
    #region Private fields

    public static StaticString AuthenticationPath = new StaticString("GameServer/OrderQuestWorldEffect");

    #endregion

    #region Constructor

    /// <summary>
    /// With the defaults, the effect is not silent, is not tied to a single empire (index -1) and
    /// has a duration of 0.
    /// </summary>
    public OrderQuestWorldEffect(string worldEffectName, bool add, bool silent = false, int empireIndex = -1, int duration = 0)
    {
        WorldEffectName = worldEffectName;
        AddEffect = add;
        EmpireIndex = empireIndex;
        Duration = duration;
        Silent = silent;
    }

    #endregion

    #region Properties

    [Flow(Control.Empire)]
    public bool AddEffect { get; private set; }

    [Flow(Control.Empire)]
    public int Duration { get; set; }

    [Flow(Control.Empire)]
    public int EmpireIndex { get; private set; }

    [Flow(Control.Empire)]
    public bool Silent { get; private set; }	

    [Flow(Control.Empire)]
    public string WorldEffectName { get; private set; }

    public override StaticString Path
    {
        get
        {
            return OrderQuestWorldEffect.AuthenticationPath;
        }
    }

    #endregion

    #region Methods

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(WorldEffectName);
        writer.Write(AddEffect);
        writer.Write(EmpireIndex);
        writer.Write(Duration);
        writer.Write(Silent);
    }

    public override string ToString()
    {
        // Only the effect name and empire index are shown; the add flag, duration and silent flag
        // are left out.
        return base.ToString() + ", world effect = " + WorldEffectName + ", empire index = " + EmpireIndex;
    } 

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        WorldEffectName = reader.ReadString();
        AddEffect = reader.ReadBoolean();
        EmpireIndex = reader.ReadInt32();
        Duration = reader.ReadInt32();
        Silent = reader.ReadBoolean();
    }
    #endregion
}
