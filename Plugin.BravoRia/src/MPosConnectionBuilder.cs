/*
 * Supplies one shared connection builder and uses it to create device connections by interface
 * type. Current lazily creates a single MPosConnectionBuilderImplementation and throws
 * NotImplementedException if the lazy value is null. Build checks that the requested type is a
 * defined enum member. For Wi-Fi, Ethernet and Bluetooth it then builds an
 * MPosConnectionImplementation from the type, connection string and device id, tracing each step
 * through MPosDebug; any other input yields null.
 */
using Plugin.BravoRia.Abstractions;
using System;
using System.Linq;

namespace Plugin.BravoRia
{
    public class MPosConnectionBuilder
    {
        /// <summary>
        /// PublicationOnly lets threads racing on the first read each run the factory, but only the
        /// first finished result is kept, and a factory exception is not cached, so a later read
        /// tries again.
        /// </summary>
        private static Lazy<IMPosConnectionBuilder> Implementation = new Lazy<IMPosConnectionBuilder>(() => CreateBuilderImpl(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        public static IMPosConnectionBuilder Current
        {
            get
            {
                var ret = Implementation.Value;
                if (ret == null)
                {
                    throw NotImplementedInReferenceAssembly();
                }
                return ret;
            }
        }

        private static IMPosConnectionBuilder CreateBuilderImpl()
        {
            return new MPosConnectionBuilderImplementation();
        }

        internal static Exception NotImplementedInReferenceAssembly()
        {
            return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
        }
    }
    internal class MPosConnectionBuilderImplementation : IMPosConnectionBuilder
    {
        /// <summary>
        /// When no deviceId is given it defaults to -1; the value is passed unchanged to the new
        /// connection.
        /// </summary>
        public IMPosConnection Build(MPosInterfaceType connectionType, string connectionString, int deviceId = -1)
        {
            MPosDebug.WriteLine("ConnectionBuilderImplementation Build : START");

            IMPosConnection builder = null;

            // Numbers cast to the enum that match no defined member, such as
            // (MPosInterfaceType)999, return null here before the switch.
            if (!Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == (int)connectionType))
            {
                MPosDebug.WriteLine("ConnectionBuilderImplementation Build : NOT MPosInterfaceType Member");
                MPosDebug.WriteLine("ConnectionBuilderImplementation Build : END");
                return null;
            }

            // A defined member with no case below leaves builder null, so the method returns null.
            switch (connectionType)
            {

                case MPosInterfaceType.MPOS_INTERFACE_WIFI:

                    MPosDebug.WriteLine("ConnectionBuilderImplementation Build : MPOS_INTERFACE_WIFI");
                    // All three cases build the same class and differ only in the connectionType
                    // passed on.
                    builder = new MPosConnectionImplementation(connectionType, connectionString, deviceId);
                    break;

                case MPosInterfaceType.MPOS_INTERFACE_ETHERNET:

                    MPosDebug.WriteLine("ConnectionBuilderImplementation Build : MPOS_INTERFACE_ETHERNET");
                    builder = new MPosConnectionImplementation(connectionType, connectionString, deviceId);
                    break;

                case MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH:

                    MPosDebug.WriteLine("ConnectionBuilderImplementation Build : MPOS_INTERFACE_BLUETOOTH");
                    builder = new MPosConnectionImplementation(connectionType, connectionString, deviceId);
                    break;

            }

            MPosDebug.WriteLine("ConnectionBuilderImplementation Build : END");
            return builder;

        }
    }


}
