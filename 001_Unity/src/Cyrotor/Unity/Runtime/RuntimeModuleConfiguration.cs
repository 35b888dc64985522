/*
 * Turns a module URL string into a module name. The string is split on '?', empty pieces are
 * dropped, and the first piece becomes ModuleName, so "MyModule?x=1" gives "MyModule". A null or
 * empty URL leaves ModuleName at its default. The implicit operator lets plain strings be used
 * where configurations are expected.
 */
namespace Cyrotor.Unity.Runtime
{
    using System;

    public class RuntimeModuleConfiguration
    {
        public static char[] Separators = new char[] { '?' };

        public RuntimeModuleConfiguration(string url)
        {
            if (string.IsNullOrEmpty(url) == false)
            {
                string[] arguments = url.Split(RuntimeModuleConfiguration.Separators, StringSplitOptions.RemoveEmptyEntries);
                this.ModuleName = arguments[0];
            }
        }

        public static implicit operator RuntimeModuleConfiguration(string url)
        {
            return new RuntimeModuleConfiguration(url);
        }

        #region Properties

        public StaticString ModuleName
        {
            get;
            private set;
        }

        #endregion
    }
}
