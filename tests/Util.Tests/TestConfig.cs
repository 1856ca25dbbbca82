using System.Configuration;
using System.Reflection;
using System.Web;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Util.Tests
{
    internal static class TestConfig
    {
        /// <summary>
        /// Mono's HttpRuntime, started outside the default AppDomain (xunit runs the tests in one of
        /// their own), swaps the configuration system for the web one, which finds no appSettings
        /// there. Start it once here and keep the test assembly's own configuration in force.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void KeepAppConfig()
        {
            FieldInfo field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            object appConfig = field.GetValue(null);
            HttpRuntime.Cache.Remove("");
            field.SetValue(null, appConfig);
        }
    }
}
