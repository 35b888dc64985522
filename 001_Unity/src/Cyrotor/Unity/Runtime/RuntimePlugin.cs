/*
 * Abstract base for module plugins. LoadPlugin and UnloadPlugin are empty virtual hooks; Runtime
 * calls LoadPlugin once per plugin, passing the module that owns it.
 */
namespace Cyrotor.Unity.Runtime
{
    using System.Xml.Serialization;
    using Cyrotor.Unity.Framework;

    [Diagnostics.Tag("Runtime")]
    public abstract class RuntimePlugin
    {
        protected RuntimePlugin()
        {
        }

        #region Methods

        public virtual void LoadPlugin(RuntimeModule runtimeModule)
        {
        }

        public virtual void UnloadPlugin()
        {
        }

        #endregion
    }
}
