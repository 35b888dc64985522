/*
 * Serializes the infiltration fields common to all infiltration orders to and from a binary
 * stream. Unpack reads the fields in exactly the order Pack writes them: action name, target GUID,
 * anti-spy result, anti-spy parameter, then a cost count followed by the costs. Any change must be
 * made on both sides.
 */
#region Usings

using System.Collections.Generic;
using System.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System.Linq;

#endregion

/// <summary>
/// Extension class for <see cref="IOrderByInfiltration"/>.
/// </summary>
public static class IOrderByInfiltrationExtension
{
    #region Public Methods

    /// <summary>
    /// Packs the specified order into the specified <see cref="BinaryWriter"/>.
    /// </summary>
    /// <param name="order">Concerned order.</param>
    /// <param name="writer">Concerned writer.</param>
    public static void Pack(this IOrderByInfiltration order, BinaryWriter writer)
    {
        writer.Write(order.InfiltrationActionName);
        writer.Write((ulong)order.InfiltratedCityGUID);
        writer.Write((int)order.AntiSpyResult);
        writer.Write(order.AntiSpyParameter);
        if (order.InfiltrationCosts == null)
        {
            // A zero count makes Unpack restore InfiltrationCosts as null, so an empty array also
            // comes back as null.
            writer.Write(0);
        }
        else
        {
            writer.Write(order.InfiltrationCosts.Length);
            for (int i = 0; i < order.InfiltrationCosts.Length; i++)
            {
                if (order.InfiltrationCosts[i] == null)
                {
                    // The int 0 is four zero bytes, which Unpack reads as the float 0 and turns
                    // back into a null entry.
                    writer.Write(0);
                    continue;
                }

                writer.Write(order.InfiltrationCosts[i].Value);
                // The resource name follows only positive values, so a zero or negative cost comes
                // back as a null entry with its name lost.
                if (order.InfiltrationCosts[i].Value > 0)
                {
                    writer.Write((string)order.InfiltrationCosts[i].ResourceName);
                }
            }
        }
    }

    /// <summary>
    /// Unpacks the specified order from the specified <see cref="BinaryReader"/>.
    /// </summary>
    /// <param name="order">Concerned order.</param>
    /// <param name="reader">Concerned reader</param>
    public static void Unpack(this IOrderByInfiltration order, BinaryReader reader)
    {
        order.InfiltrationActionName = reader.ReadString();
        // The GUID travels as its 64-bit value.
        order.InfiltratedCityGUID = (GameEntityGUID)reader.ReadUInt64();
        order.AntiSpyResult = (DepartmentOfIntelligence.AntiSpyResult)reader.ReadInt32();
        order.AntiSpyParameter = reader.ReadSingle();
        int costCount = reader.ReadInt32();
        if (costCount > 0)
        {
            List<ConstructionCost> costs = new List<ConstructionCost>();
            for (int i = 0; i < costCount; i++)
            {
                ConstructionCost cost = null;
                float costValue = reader.ReadSingle();
                // Mirrors Pack: a name is read only after a positive value.
                if (costValue > 0)
                {
                    var resourceName = reader.ReadString();
                    cost = new ConstructionCost(resourceName, costValue, true, false);
                }

                costs.Add(cost);
            }

            order.InfiltrationCosts = costs.ToArray();
        }
        else
        {
            order.InfiltrationCosts = null;
        }
    }

    #endregion
}
