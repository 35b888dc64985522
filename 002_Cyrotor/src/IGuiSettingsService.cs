/*
 * Declares two constrained GUI settings: a boolean toggle and a string colour palette drop list.
 */
using Cyrotor.Unity.Options;

public interface IGuiSettingsService : Cyrotor.Unity.Framework.IService
{
	/// <summary>
	/// HighDefinitionUI uses Priority 10 with Latent true, while EmpireColorPalette below uses
	/// Priority 20 with Latent false.
	/// </summary>
	[OptionTypeConstrained]
	[OptionTypeToggle("HighDefinitionUI", Priority = 10, Latent = true)]
	bool HighDefinitionUI { get; set; }

	[OptionTypeEmpireColorPaletteDropList("EmpireColorPalette", Priority = 20, Latent = false)]
	[OptionTypeConstrained]
	string EmpireColorPalette { get; set; }
}
