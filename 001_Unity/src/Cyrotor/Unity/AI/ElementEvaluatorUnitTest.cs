/*
 * Builds an evaluator for string elements with no helper and no context, then registers two
 * outputs against this class so that its static methods marked with the utility attribute become
 * their utility functions. The test passes if registration does not throw.
 */
using Cyrotor.Test;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.AI.Evaluation;

namespace Cyrotor.Unity.AI
{
    public class ElementEvaluatorUnitTest
    {
        public ElementEvaluatorUnitTest()
        {
        }

        [UnitTestMethod("AI", UnitTestMethodAttribute.Scope.Global)]
        public static void UnitTest_ElementEvaluator(UnitTestResult unitTestResult)
        {
            unitTestResult.Start();

            ElementEvaluator<string, InterpreterContext> elementEvaluator = new ElementEvaluator<string, InterpreterContext>(null, null);

            elementEvaluator.RegisterOutputs(typeof(Cyrotor.Unity.AI.ElementEvaluatorUnitTest), new string[2] { "Output1", "Output2" });

            unitTestResult.Success();
        }

        [UtilityFunction("Output1")]
        private static float UtilityFunction_Output1(string element, InterpreterContext context, float aiParameterValue, AIHeuristicAnalyser.Context debugContext)
        {
            float value = aiParameterValue;

            // Output1 lowers the summed raw value by two, so a raw total of 5 gives a utility of
            // 3.
            float substractValue = 2f;
            value -= substractValue;

            return value;
        }

        [UtilityFunction("Output2")]
        private static float UtilityFunction_Output2(string element, InterpreterContext context, float aiParameterValue, AIHeuristicAnalyser.Context debugContext)
        {
            // Output2 ignores its input, so its interest is zero whatever the context weight.
            return 0f;
        }
    }
}
