namespace Cyrotor.Unity.Options
{
	/// <summary>
	/// A key binding option; its title is the name of the bound key action.
	/// </summary>
	public class OptionTypeKeyMappingAttribute : OptionTypeAttribute
	{
		public OptionTypeKeyMappingAttribute(string title)
			: base(title)
		{
		}
	}
}
