/*
 * Holds a resource name together with the asked and missing amounts, as three public fields.
 */
using Cyrotor;

public struct MissingResource
{
	public StaticString ResourceName;

	public float AskedResourceValue;

	public float MissingResourceValue;
}
