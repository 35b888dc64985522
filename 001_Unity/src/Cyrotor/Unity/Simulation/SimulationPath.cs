/*
 * A path over simulation objects whose tag checks consult the global tag set. ValidateTag tests
 * each token of a parsed path against an object's tags, using per-token bit flags that say whether
 * the token is global and whether it is negated.
 */
namespace Cyrotor.Unity.Simulation
{
    using System;
    using Cyrotor.Path;
    using Cyrotor.Unity.Simulation.Advanced;
    using Cyrotor.Collections;

    public partial class SimulationPath : Path<SimulationObject>
    {
        private const int ModuloMask = 0x00000007;

        public SimulationPath(string path) : base(path)
        {
        }

        public static bool ValidateTag(Tags tags, PathTokens pathTokens)
        {
            int i, j;

            bool result;
            for (int k = 0; k < pathTokens.InternalLength; ++k)
            {
                // The flags are packed eight per entry: token k = 11 reads bit 3 of entry 1 of
                // each flag array.
                i = k >> 3; // equivalent to k/8
                j = k & 7;  // equivalent to k%8

                // global tags are check against global tags
                if ((pathTokens.InternalGlobalTokens[i] & (0x01 << j)) > 0)
                {
                    result = SimulationGlobal.GlobalTagsContains(pathTokens.InternalPathTokens[k]);
                }
                else
                {
                    result = tags.Contains(pathTokens.InternalPathTokens[k]);
                }

                // inverted tokens are checked for "Does not contains"
                if ((pathTokens.InternalInvertedTokens[i] & (0x01 << j)) > 0)
                {
                    result = !result;
                }

                // the first invalid return false
                if (!result)
                {
                    // One failing token rejects the whole path. Reaching the end means every token
                    // passed, and a path with no tokens passes too.
                    return false;
                }
            }

            return true;
        }

        protected override bool GlobalTagsContains(StaticString tag)
        {
            return SimulationGlobal.GlobalTagsContains(tag);
        }
    }
}
