/// <summary>
/// Category of a district: center, exploitation, extension, improvement or camp.
/// </summary>
public enum DistrictType
{
	Center,
	Exploitation,
	Extension,
	Improvement,
	Camp
}
