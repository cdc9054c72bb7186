using System.Runtime.CompilerServices;

namespace Plugin.BravoRia
{
    internal static class DebugHelper
    {
        /// <summary>
        /// A short id for an instance's log lines: its type name and identity hash, e.g.
        /// "MPosConnectionImplementation#02A4F1C3".
        /// </summary>
        public static string GetId(object instance)
        {
            return instance.GetType().Name + "#" + RuntimeHelpers.GetHashCode(instance).ToString("X8");
        }
    }
}
