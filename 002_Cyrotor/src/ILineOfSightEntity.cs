/*
 * Describes a positionable entity that takes part in line of sight: its empire, infiltration bits,
 * vision height, vision and detection ranges, and settable active, dirty and data members.
 */
using Cyrotor;

public interface ILineOfSightEntity : IWorldPositionable
{
	Empire Empire { get; }

	int EmpireInfiltrationBits { get; }

	bool IgnoreFog { get; }

	bool LineOfSightActive { get; set; }

	LineOfSightData LineOfSightData { get; set; }

	/// <summary>
	/// LineOfSightDirty has a setter, so code outside the entity can both raise and clear it.
	/// </summary>
	bool LineOfSightDirty { get; set; }

	int LineOfSightVisionHeight { get; }

	int LineOfSightDetectionRange { get; }

	int LineOfSightVisionRange { get; }

	VisibilityController.VisibilityAccessibility VisibilityAccessibilityLevel { get; }
}
