// Stand-in for the outside client library's licensing information (FlxDotNetClient): it detects
// nothing and answers that the machine type is unknown.
using FlxConnectClient;

namespace FlxDotNetClient
{
    /// <summary>
    /// Gives the licensing information of this machine.
    /// </summary>
    public static class LicensingFactory
    {
        public static ILicensing GetLicensing(byte[] identity, string storagePath)
        {
            return new Licensing();
        }
    }

    /// <summary>
    /// Licensing information whose license manager knows no machine type.
    /// </summary>
    internal sealed class Licensing : ILicensing, IVirtualMachineInformation
    {
        public object LicenseManager
        {
            get { return this; }
        }

        public MachineTypeEnum VirtualMachineType
        {
            get { return MachineTypeEnum.Unknown; }
        }

        public void Dispose()
        {
        }
    }
}
