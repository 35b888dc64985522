/*
 * Holds one prerequisite together with the boolean outcome of its check, as a plain value pair for
 * diagnostics.
 */
namespace Cyrotor.Unity.AI.Evaluation.Diagnostics
{
    using Cyrotor;
    using Cyrotor.Unity.AI.Decision;

    public struct AIPrerequisiteResult<TContext>
    {
        public IAIPrerequisite<TContext> AIPrerequisite;

        public bool CheckResult;

        public AIPrerequisiteResult(IAIPrerequisite<TContext> aiPrerequisite, bool checkResult)
        {
            this.AIPrerequisite = aiPrerequisite;
            this.CheckResult = checkResult;
        }
    }
}
