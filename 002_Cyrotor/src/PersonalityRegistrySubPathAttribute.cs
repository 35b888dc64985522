/*
 * A path attribute of the SubPath kind, so its path is appended to the current one.
 */
using System;

public class PersonalityRegistrySubPathAttribute : PersonalityRegistryPathAttribute
{
	public PersonalityRegistrySubPathAttribute(string format, params object[] parameters) : base(PersonalityRegistryPathAttribute.Type.SubPath, format, parameters)
	{
	}
}
