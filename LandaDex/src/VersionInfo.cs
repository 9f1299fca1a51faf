/*
 * Reads the descriptive attributes of a given assembly as strings for display. The attribute
 * readers take the first matching attribute declared on the assembly itself and return an empty
 * string when there is none. The title instead falls back to the file name, and the version comes
 * from the assembly name.
 */
using System;
using System.Reflection;
using System.IO;

namespace LandaDex
{
    public static class VersionInfo
    {
        /// <summary>
        /// Returns assembly title as string
        /// </summary>
        public static string GetAssemblyTitle(Assembly aAssembly)
        {
            object[] attributes = aAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
            if (attributes.Length > 0)
            {
                AssemblyTitleAttribute asmVersion = (AssemblyTitleAttribute)attributes[0];
                // An empty title is treated like a missing one and falls through to the file name.
                if (asmVersion.Title != "")
                {
                    return asmVersion.Title;
                }
            }


            return Path.GetFileNameWithoutExtension(aAssembly.GetName().CodeBase);

        }

        /// <summary>
        /// Returns assembly version as string (xx.xx.)
        /// </summary>
        public static string GetAssemblyVersion(Assembly aAssembly)
        {
            return aAssembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Returns assembly description as string
        /// </summary>
        public static string GetAssemblyDescription(Assembly aAssembly)
        {
            object[] attributes = aAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);

            if (attributes.Length == 0)
            {
                return "";
            }

            // Unlike the title, an empty Description is returned as it is.
            return ((AssemblyDescriptionAttribute)attributes[0]).Description;

        }

        /// <summary>
        /// Returns assembly product as string
        /// </summary>
        public static string GetAssemblyProduct(Assembly aAssembly)
        {
            object[] attributes = aAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);

            if (attributes.Length == 0)
            {
                return "";
            }

            return ((AssemblyProductAttribute)attributes[0]).Product;

        }
        /// <summary>
        /// Returns assembly copyright as string
        /// </summary>
        public static string GetAssemblyCopyright(Assembly aAssembly)
        {
            // Uses the same first-attribute-or-empty rule as the description and product readers.
            object[] attributes = aAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);

            if (attributes.Length == 0)
            {
                return "";
            }

            return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;

        }

        /// <summary>
        /// Same rule: the first company attribute declared on the assembly, or an empty string.
        /// </summary>
        public static string GetAssemblyCompany(Assembly aAssembly)
        {
            object[] attributes = aAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);

            if (attributes.Length == 0)
            {
                return "";
            }

            return ((AssemblyCompanyAttribute)attributes[0]).Company;
        }

        public static string GetAssemblyTrademark(Assembly aAssembly)
        {
            object[] attributes = aAssembly.GetCustomAttributes(typeof(AssemblyTrademarkAttribute), false);

            if (attributes.Length == 0)
            {
                return "";
            }

            return ((AssemblyTrademarkAttribute)attributes[0]).Trademark;
        }
    }

}
