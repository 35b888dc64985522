using Cyrotor;

/// <summary>
/// Supplies an attribute's value and its delta by attribute name.
/// </summary>
public interface IAttributeFeatureProvider
{
	float GetAttributeValue(StaticString attributeName);

	float GetAttributeDelta(StaticString attributeName);
}
