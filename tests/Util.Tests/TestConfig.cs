using System;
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
        /// there. Start it once here, as the ASP.NET host would for an application at /app in this
        /// folder, and keep the test assembly's own configuration in force.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void KeepAppConfig()
        {
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/app");
            FieldInfo field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            object appConfig = field.GetValue(null);
            HttpRuntime.Cache.Remove("");
            field.SetValue(null, appConfig);
        }
    }
}
