/*
 * Records an output value produced by passing a parameter's value through a converter. It keeps
 * the source parameter, the converter and the input value, so that Infos can explain where the
 * number came from.
 */
namespace Cyrotor.Unity.AI.Evaluation.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using Cyrotor;
    using Cyrotor.Unity.AI.Decision;

    public struct ConversionResult<TContext> : IOutputResult<TContext>
    {
        public IAIParameterConverter<TContext> AIParameterConverter;

        public float ValueBeforeConversion;

        public ConversionResult(IAIParameter<TContext> aiParameter, IAIParameterConverter<TContext> aiParameterConverter, float valueBeforeConversion, float convertedValue)
        {
            this.AIParameter = aiParameter;
            this.AIParameterConverter = aiParameterConverter;
            this.ValueBeforeConversion = valueBeforeConversion;
            // OutputValue holds the converted number; the pre-conversion input is kept only for
            // the Infos text.
            this.OutputValue = convertedValue;
        }

        public IAIParameter<TContext> AIParameter { get; private set; }

        public float OutputValue { get; private set; }

        public IEnumerable<string> Infos
        {
            get
            {
                // The input is formatted to two decimals, so 0.5 becomes "0.50".
                yield return string.Format("from conversion of {0} {1}", this.ValueBeforeConversion.ToString("0.00"), this.AIParameter.Name);
                yield return string.Format("{0}: {1}", this.AIParameter.Name, this.AIParameter);
                yield return string.Format("Converter: {0}", this.AIParameterConverter);
            }
        }
    }
}
