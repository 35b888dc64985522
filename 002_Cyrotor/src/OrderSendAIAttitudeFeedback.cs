/*
 * Sends AI attitude feedback that names a reference empire, a target empire and a localization
 * string. Pack writes the two indexes and then the string. Unpack restores them in that order and
 * converts the string back into a StaticString.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSendAIAttitudeFeedback : Order
{
	#region Private fields

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderSendAIAttitudeFeedback");

	#endregion

	#region Constructor

	public OrderSendAIAttitudeFeedback(int referenceEmpireIndex, int targetEmpireIndex, StaticString feedbackLocalizationString)
	{
		this.ReferenceEmpireIndex = referenceEmpireIndex;
		this.TargetEmpireIndex = targetEmpireIndex;
		this.FeedbackLocalizationString = feedbackLocalizationString;
	} 

	#endregion

	#region Properties

	/// <summary>
	/// These three properties are marked with flow control None, unlike the Empire or Game control
	/// used by the other orders shown here.
	/// </summary>
	[Flow(Order.Control.None)]
	public int ReferenceEmpireIndex { get; private set; }
	
	[Flow(Order.Control.None)]
	public int TargetEmpireIndex { get; private set; }
	
	[Flow(Order.Control.None)]
	public StaticString FeedbackLocalizationString { get; private set; }
	
	public override StaticString Path
	{
		get { return OrderSendAIAttitudeFeedback.AuthenticationPath; }
	} 

	#endregion

	#region Methods

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The assert checks that the localization string is neither null nor empty before it is
		// written.
		Diagnostics.Assert(!string.IsNullOrEmpty(this.FeedbackLocalizationString));
		writer.Write(this.ReferenceEmpireIndex);
		writer.Write(this.TargetEmpireIndex);
		writer.Write((string)this.FeedbackLocalizationString);
	}

	public override string ToString()
	{
		// Lists both empire indexes and the localization string for logs.
		return base.ToString() + string.Format(", reference empire index: {0}, target empire index: {1}, feedback localization string: {2}", this.ReferenceEmpireIndex, this.TargetEmpireIndex, this.FeedbackLocalizationString);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		this.ReferenceEmpireIndex = reader.ReadInt32();
		this.TargetEmpireIndex = reader.ReadInt32();
		this.FeedbackLocalizationString = (StaticString) reader.ReadString();
	}
	#endregion
}
