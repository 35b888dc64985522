/*
 * Records a bribe of a village, charged to the military account, with its own version attribute
 * ahead of the base data so the objective ID could be added in version 2.
 */
#region Using Directives

using Cyrotor;
using AmiMath = Cyrotor.Mathematics;

#endregion

public class EvaluableMessage_Bribe : EvaluableMessage
{
   // Constructors
   public EvaluableMessage_Bribe(ulong villageGUID, ulong globalObjectiveMessageID)
      : base(BlackboardLayerID.Empire, 1, AILayer_AccountManager.MilitaryAccountName)
   {
      this.VillageGUID = villageGUID;
      // Cost starts at 0; among the methods shown, only ReadXml changes it.
      this.Cost = 0;
      GlobalObjectiveMessageID = globalObjectiveMessageID;
   }
   public EvaluableMessage_Bribe()
      : base(BlackboardLayerID.Empire)
   {
   }

   // Properties
   public float Cost { get; protected set; }
   public ulong GlobalObjectiveMessageID { get; protected set; }
   public ulong VillageGUID { get; protected set; }

   public override void ReadXml(Cyrotor.Xml.XmlReader reader)
   {
      int _version = reader.ReadVersionAttribute();
      
      this.VillageGUID = reader.GetAttribute<ulong>("VillageGUID");
      this.Cost = reader.GetAttribute<float>("Cost");
      
      // Version 1 data has no objective ID, so it keeps its default of 0.
      if (_version >= 2)
      {
         GlobalObjectiveMessageID = reader.GetAttribute<ulong>("GlobalObjectiveMessageID");
      }
      base.ReadXml(reader);
   }

   public override string Summary(Empire empire, Blackboard blackboard)
   {
      return string.Format("{0,20} | Village {1,-10} | Cost {2,-10} | ObjectiveID {3,-10}", "Bribe", VillageGUID, this.Cost, GlobalObjectiveMessageID);
   }

   public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
   {
      // Version 2 is requested, and the objective ID is written only when the returned version is
      // 2 or more, mirroring ReadXml.
      int _version = writer.WriteVersionAttribute(2);
      writer.WriteAttributeString<ulong>("VillageGUID", VillageGUID);
      writer.WriteAttributeString<float>("Cost", this.Cost);
      if (_version >= 2)
      {
         writer.WriteAttributeString<ulong>("GlobalObjectiveMessageID", GlobalObjectiveMessageID);
      }
      base.WriteXml(writer);
   }
}
