using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// Two TryResolve overloads, told apart only by the type of their out parameter, yield either a
/// mapping name or an InterpreterContext.
/// </summary>
public interface IWorldEntityMappingOverride
{
	bool TryResolve(out string mappingName);

	bool TryResolve(out InterpreterContext context);
}
