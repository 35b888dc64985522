/*
 * Runtime effect that changes movement cost around its position by adding the definition's
 * MovementCostModifier to shared per-position lists in
 * WorldEffectManager.PositionMovementCostModifiers. Activate finds the positions inside a circle
 * of the definition's Range, records them in affectedPositions and adds the modifier there.
 * Deactivate removes one copy of the value from each recorded position. The recorded positions go
 * through XML, and reading re-adds the modifiers, so a loaded effect contributes just as an
 * activated one does without Activate being called.
 */
using Cyrotor;
using Cyrotor.Xml;

public class WorldEffect_MovementCostModifier : WorldEffect, Cyrotor.Xml.Serialization.IXmlSerializable
{
    /// <summary>
    /// Positions this effect has added its modifier to; Deactivate and WriteXml walk exactly this
    /// array.
    /// </summary>
    protected WorldPosition[] affectedPositions;

    public WorldEffect_MovementCostModifier()
    {
        // Starts empty, so Deactivate or WriteXml before any Activate handles zero positions.
        this.affectedPositions = new WorldPosition[0];
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        // Count is read from the AffectedPositions element's attributes before that element is
        // entered, which matches WriteXml writing Count onto it.
        int count = reader.GetAttribute<int>("Count");
        this.affectedPositions = new WorldPosition[count];
        reader.ReadStartElement("AffectedPositions");
        for (int index = 0; index < this.affectedPositions.Length; index++)
        {
            // Row and Column are attributes of the current WorldPosition element, so they must be
            // read before ReadStartElement moves past it.
            this.affectedPositions[index].Row = reader.GetAttribute<short>("Row");
            this.affectedPositions[index].Column = reader.GetAttribute<short>("Column");
            reader.ReadStartElement("WorldPosition");
            reader.ReadEndElement("WorldPosition");
        }
        reader.ReadEndElement("AffectedPositions");

        // Re-applies the loaded positions to the manager's lists. This needs WorldEffectDefinition
        // and WorldEffectManager to be set already, as Initialize does.
        this.AddMovementCostModifier(this.affectedPositions);
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);

        writer.WriteStartElement("AffectedPositions");
        writer.WriteAttributeString<int>("Count", this.affectedPositions.Length);
        for (int index = 0; index < this.affectedPositions.Length; index++)
        {
            writer.WriteStartElement("WorldPosition");
            writer.WriteAttributeString<short>("Row", this.affectedPositions[index].Row);
            writer.WriteAttributeString<short>("Column", this.affectedPositions[index].Column);
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    public override void Activate()
    {
        // Failed prerequisites leave affectedPositions unchanged, so a later Deactivate on a fresh
        // effect removes nothing.
        if (this.WorldEffectDefinition.CheckPrerequisites(this.Empire) == false)
            return;

        base.Activate();

        // The circle is centred on the effect's position with the definition's Range as radius,
        // and it is clipped to the world's parameters.
        var circle = new WorldCircle(this.WorldPosition, this.WorldEffectDefinition.Range);
        this.affectedPositions = circle.GetWorldPositions(this.WorldEffectManager.WorldPositionningService.World.WorldParameters);

        this.AddMovementCostModifier(this.affectedPositions);
    }

    public override void Deactivate()
    {
        base.Deactivate();

        WorldEffectDefinition_MovementCostModifier worldEffectDefinition = this.WorldEffectDefinition as WorldEffectDefinition_MovementCostModifier;
        for (int index = 0; index < this.affectedPositions.Length; index++)
        {
            WorldPosition position = this.affectedPositions[index];
            // Positions with no list, or with a null list, are skipped.
            if (this.WorldEffectManager.PositionMovementCostModifiers.ContainsKey(position) && this.WorldEffectManager.PositionMovementCostModifiers[position] != null)
            {
                // List.Remove takes out only the first equal value. For example, two effects each
                // adding 0.5 to the same tile leave [0.5] after one of them deactivates. Emptied
                // lists stay in the dictionary.
                this.WorldEffectManager.PositionMovementCostModifiers[position].Remove(worldEffectDefinition.MovementCostModifier);
            }
        }
    }

    protected void AddMovementCostModifier(WorldPosition[] positions)
    {
        // The as-cast yields null when the definition is of another type, so this effect has to be
        // paired with a WorldEffectDefinition_MovementCostModifier.
        WorldEffectDefinition_MovementCostModifier worldEffectDefinition = this.WorldEffectDefinition as WorldEffectDefinition_MovementCostModifier;
        for (int index = 0; index < positions.Length; index++)
        {
            WorldPosition position = positions[index];
            // Creates the list on first use, or when a null list is stored, and then appends. A
            // position that appears twice in the array receives two copies of the modifier.
            if (!this.WorldEffectManager.PositionMovementCostModifiers.ContainsKey(position))
            {
                this.WorldEffectManager.PositionMovementCostModifiers.Add(position, new System.Collections.Generic.List<float>());
            }
            if (this.WorldEffectManager.PositionMovementCostModifiers[position] == null)
            {
                this.WorldEffectManager.PositionMovementCostModifiers[position] = new System.Collections.Generic.List<float>();
            }
            this.WorldEffectManager.PositionMovementCostModifiers[position].Add(worldEffectDefinition.MovementCostModifier);
        }
    }
}
