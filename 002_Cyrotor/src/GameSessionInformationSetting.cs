/*
 * Component holding editor-assigned references for one session option row: its option name,
 * transform, title and value labels, and toggle.
 */
using UnityEngine;

public class GameSessionInformationSetting : MonoBehaviour
{
	#region Exposed in editor
	public string OptionName;
	public AgeTransform AgeTransform;
	public AgePrimitiveLabel Title;
	public AgePrimitiveLabel Value;
	public AgeControlToggle Toggle;
	#endregion

	#region Propoerties

	private OptionDefinition OptionDefinition { get; set; }
	private Session Session { get; set; }
	#endregion
}
