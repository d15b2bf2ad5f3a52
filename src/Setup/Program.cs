/*
 * Registers an AssemblyResolve handler when the app is constructed, so that referenced assemblies
 * stored in the executable's resources can be loaded when normal probing fails.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Windows;

namespace Setup
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App() : base()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
        }
        /// <summary>
        /// Maps the requested name to a resource key, e.g. "Foo.Bar, Version=1.0" becomes
        /// "Foo_Bar". Names ending in _resources, and names with no such resource, get null.
        /// </summary>
        Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            String resourceName = args.Name.Contains(",") ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", "");
            resourceName = resourceName.Replace(".", "_");
            if (resourceName.EndsWith("_resources") ) return null;
            var assemblyBytes = (byte[])new ResourceManager(this.GetType().Namespace + ".Properties.Resources", Assembly.GetExecutingAssembly()).GetObject(resourceName);
            return assemblyBytes != null ? Assembly.Load(assemblyBytes) : null;
        }

    }
}
