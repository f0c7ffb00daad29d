/*
 * Derives version strings from the executing assembly's product attribute and from a loaded
 * JalriMex.AI assembly. Each public value is cached in a static field on first read, so later
 * reads return the same value.
 */
using System;
using System.Linq;
using System.Reflection;

namespace JalriMex.CcTool.Utility
{
    /// <summary>
    /// 版本
    /// </summary>
    public class VersionUtil
    {
        private string _version;

        private string version
        {
            get
            {
                if (_version == null)
                {
                    AssemblyProductAttribute attribute =
                        (AssemblyProductAttribute) Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(),
                            typeof(AssemblyProductAttribute));
                    _version = attribute.Product;
                }

                return _version;
            }
        }

        public static string _winversion;

        public static string winversion
        {
            get
            {
                if (_winversion == null)
                {
                    // Major is the current year minus 2020, and minor and build are characters 4–5
                    // and 6–7 of the product string, each 0 if not numeric. For example, product
                    // "ABCD0305" read four years after the base year gives "4.3.5". A product
                    // string shorter than 8 characters makes Substring throw.
                    string version = new VersionUtil().version;
                    int baseYear = 2020;
                    int major = DateTime.Now.Year - baseYear;
                    int minor = 0;
                    int.TryParse(version.Substring(4, 2), out minor);
                    int build = 0;
                    int.TryParse(version.Substring(6, 2), out build);
                    // Cached on first read, so the year-based major part stays fixed for the rest
                    // of the process.
                    _winversion = string.Format("{0}.{1}.{2}", major, minor, build);
                }

                return _winversion;
            }
        }

        private static string _upversion;

        public static string upversion
        {
            get
            {
                if (_upversion == null)
                {
                    _upversion = new VersionUtil().version ?? "";
                }

                return _upversion;
            }
        }

        private static string _aiversion;

        /// <summary>
        /// AI组件（JalriMex.AI 程序集）的版本
        /// </summary>
        public static string aiversion
        {
            get
            {
                if (_aiversion == null)
                {
                    // Only assemblies already loaded into the domain are searched. If the AI
                    // assembly is not loaded yet, "" is cached and returned from then on.
                    Assembly ai = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "JalriMex.AI");
                    _aiversion = ai?.GetName().Version.ToString() ?? "";
                }

                return _aiversion;
            }
        }
    }
}
