/*
 * Loads a class from an assembly file into a new application domain, named after the class and
 * rooted at the assembly's folder, and returns a proxy to the instance. Every domain created is
 * kept in a shared static list, and UnloadAllInstances unloads them all and empties the list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Peltebex.Utilities
{
    public static class InstanceManager
    {
        static List<AppDomain> _appDomains = new List<AppDomain>();

        public static object CreateInstance(string className, string assemblyFileName)
        {
            var fullName = Path.GetFullPath(assemblyFileName);
            // Setting ApplicationBase to the assembly's folder makes the new domain look for the
            // assembly's dependencies there.
            var setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(fullName) };
            var appDomain = AppDomain.CreateDomain(className, null, setup);
            _appDomains.Add(appDomain);
            return appDomain.CreateInstanceFromAndUnwrap(fullName, className);
        }

        public static void UnloadAllInstances()
        {
            _appDomains.ForEach(AppDomain.Unload);
            _appDomains.Clear();
        }
    }
}
