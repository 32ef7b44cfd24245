/*
 * What the whole program shares: its logger factory and the information of its assembly.
 */
using Microsoft.Extensions.Logging;
using System.IO;
using System.Reflection;

namespace ColorStatusExecutableAction
{
    public class ApplicationBase(ILoggerFactory loggerFactory, Assembly assembly)
    {
        public ILoggerFactory LoggerFactory { get; } = loggerFactory;
        public AssemblyInformation AssemblyInformation { get; } = new(assembly);
    }

    public class AssemblyInformation(Assembly assembly)
    {
        /// <summary>
        /// The product name and version, for example "ColorStatusExecutableAction 1.0.0".
        /// </summary>
        public string InformationStringTitleVersion =>
            assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product + " " + assembly.GetName().Version.ToString(3);

        public string Directory => Path.GetDirectoryName(assembly.Location);
    }
}
