/*
 * Reads one assembly-level attribute by type, defaulting to the executing assembly, and defines
 * the exception type used for group-policy failures.
 */
using System;
using Microsoft.Win32;
using System.Linq;
using System.Reflection;
using System.Security.Principal;

namespace PELRETEC.LocalPolicy
{
    internal class AssemblyInfoHelper
    {
        internal static T GetAssemblyAttribute<T>() where T : Attribute { return GetAssemblyAttribute<T>(Assembly.GetExecutingAssembly()); }
        internal static T GetAssemblyAttribute<T>(Assembly assembly) where T : Attribute
        {
            var attrs = assembly.GetCustomAttributes(typeof(T), true);
            // Returns null when the attribute is absent; when several match, the first one
            // returned is used.
            return attrs.Length == 0 ? null : (T)attrs.First();
        }

    }

    public class GroupPolicyException : Exception
    {
        internal GroupPolicyException(string message) : base(message) { }
    }
}
