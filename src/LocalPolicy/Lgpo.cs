/*
 * Supporting types for local group policy access: a reflection helper that returns one attribute
 * from an assembly, two exception types, and a settings object that packs two booleans into a bit
 * flag. Callers build GroupPolicyObjectSettings with the options they want, and other code in this
 * namespace reads its internal Flag when it needs the combined bit value.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Principal;
using MICROSOFT_WINDOWS_GROUP_POLICY_GROUP_POLICY_OBJECT_TYPE = System.UInt64;

namespace LocalPolicy {
    internal class AssemblyInfoHelper {
        #region Methods
        internal static T GetAssemblyAttribute<T>()
        where T : Attribute {
            return GetAssemblyAttribute<T>(System.Reflection.Assembly
                                           .GetExecutingAssembly());
        }

        internal static T GetAssemblyAttribute<T>(
            System.Reflection.Assembly assembly
        )
        where T : Attribute {
            // Passing true makes the lookup include inherited attributes as well.
            object[] attributes = assembly.GetCustomAttributes(typeof(T), true);

            // When the attribute is absent, null is returned rather than an exception, so callers
            // must check the result.
            if (attributes == null || attributes.Length == 0) {
                return (T)null;
            }

            // If T appears several times, only the first element of the returned array is used.
            return (T)attributes.First();
        }
        #endregion
    }

    public class GroupPolicyException : Exception {
        #region Constructor
        internal GroupPolicyException(string message)
            : base(message) {
        }
        #endregion
    }

    public class GroupPolicyObjectSettings
    {
        #region Fields
        public readonly bool LoadRegistryInformation;
        public readonly bool Readonly;
        /// <summary>
        /// The two constants are separate bits so that both options can be set together with OR.
        /// </summary>
        private const uint registryFlag = 0x00000001;
        private const uint readonlyFlag = 0x00000002;
        #endregion
        #region Constructors
        public GroupPolicyObjectSettings(bool loadRegistryInfo = true,
                                         bool readOnly = false)
        {
            LoadRegistryInformation = loadRegistryInfo;
            Readonly = readOnly;
        }
        #endregion
        #region Properties
        internal uint Flag
        {
            get
            {
                // Example: the defaults (true, false) give 0x1, both true give 0x3, and both false
                // give 0.
                uint flag = 0;

                if (LoadRegistryInformation)
                {
                    flag |= registryFlag;
                }

                if (Readonly)
                {
                    flag |= readonlyFlag;
                }

                return flag;
            }
        }
        #endregion
    }

    public class RequiresSingleThreadedApartmentException : Exception
    {
        #region Fields
        private const string message =
            "This library requires use of a single-threaded apartment. Decorate your main method with the [STAThread] attribute. See http://msdn.microsoft.com/en-gb/library/windows/desktop/ms680112(v=vs.85).aspx for more documentation";
        #endregion
        #region Constructors
        /// <summary>
        /// The caller's exception becomes InnerException, so the original failure stays available
        /// next to the apartment message.
        /// </summary>
        public RequiresSingleThreadedApartmentException(
            Exception innerException)
            : base(
                "This library requires use of a single-threaded apartment. Decorate your main method with the [STAThread] attribute. See http://msdn.microsoft.com/en-gb/library/windows/desktop/ms680112(v=vs.85).aspx for more documentation",
                innerException) { }
        #endregion
    }
}
