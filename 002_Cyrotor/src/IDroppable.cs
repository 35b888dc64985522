/*
 * Weighted, XML- and binary-serializable droppable with a duplicate flag, a GUI symbol and string,
 * and tooltip content built per empire.
 */
using UnityEngine;
using Cyrotor.Xml.Serialization;
using Cyrotor.IO;

public interface IDroppable : IXmlSerializable, IBinarySerializable
{
	// Properties
	bool CanHaveDuplicate { get; }
	int Weight { get; }
	string GUISymbol { get; }

	// Methods
	bool Equals(IDroppable other);
	string ToGuiString();
	void ComputeDroppableTooltipContent(AgeTooltip tooltip, Empire empire);
	void ComputeDroppableTooltipContent(Empire empire, out string tooltipClass, out string tooltipContent, out object clientData);
}
