/*
 * Tags types and members with a registry path and builds personality paths from them.
 * ComputePersonalityPath reads the attribute from a member and makes sure its path ends with a
 * slash. It then either replaces the current path (Override) or appends to it (SubPath).
 */
using System;
using System.Reflection;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
public class PersonalityRegistryPathAttribute : Attribute
{
	public enum Type
	{
		Override,
		SubPath
	}

	public string Path { get; private set; }

	public PersonalityRegistryPathAttribute.Type AttributeType { get; private set; }

	public PersonalityRegistryPathAttribute(string format, params object[] parameters)
	{
		if (format == null)
		{
			throw new ArgumentNullException("format");
		}
		this.AttributeType = PersonalityRegistryPathAttribute.Type.Override;
		// Because of params, leaving out the arguments still passes an empty array, so the format
		// goes through string.Format unless null is passed.
		this.Path = ((parameters == null) ? format : string.Format(format, parameters));
	}

	protected PersonalityRegistryPathAttribute(PersonalityRegistryPathAttribute.Type type, string format, params object[] parameters)
	{
		if (format == null)
		{
			throw new ArgumentNullException("format");
		}
		this.AttributeType = type;
		this.Path = ((parameters == null) ? format : string.Format(format, parameters));
	}

	public static string ComputePersonalityPath(MemberInfo memberInfo, string currentPath = "")
	{
		if (memberInfo == null)
		{
			throw new ArgumentNullException("memberInfo");
		}
		PersonalityRegistryPathAttribute personalityRegistryPathAttribute = Attribute.GetCustomAttribute(memberInfo, typeof(PersonalityRegistryPathAttribute)) as PersonalityRegistryPathAttribute;
		if (personalityRegistryPathAttribute == null)
		{
			// A member without the attribute leaves the current path as it was.
			return currentPath;
		}
		string text = personalityRegistryPathAttribute.Path;
		if (text.Length > 0 && text[text.Length - 1] != '/')
		{
			text += '/';
		}
		// With a current path of "AI/", a SubPath of "Army" gives "AI/Army/", while an Override of
		// "Army" gives "Army/"; an empty path gets no slash.
		switch (personalityRegistryPathAttribute.AttributeType)
		{
		case PersonalityRegistryPathAttribute.Type.Override:
			currentPath = text;
			break;
		case PersonalityRegistryPathAttribute.Type.SubPath:
			currentPath += text;
			break;
		}
		return currentPath;
	}
}
