using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace DG.Utils
{
    /// <summary>Resolves assemblies the runtime cannot find: loads "name.dll" from the site's folder or its bin folder.</summary>
    public class AsMgr
    {
        readonly List<string> _folders = new List<string>();

        public void Hook(AppDomain domain)
        {
            domain.AssemblyResolve += Resolve;
        }

        public void Init0(string baseDir)
        {
            _folders.Add(baseDir);
            _folders.Add(Path.Combine(baseDir, "bin"));
        }

        Assembly Resolve(object sender, ResolveEventArgs args)
        {
            string fileName = new AssemblyName(args.Name).Name + ".dll";
            foreach (string folder in _folders)
            {
                string path = Path.Combine(folder, fileName);
                if (File.Exists(path))
                    return Assembly.LoadFrom(path);
            }
            return null;
        }
    }
}
