/*
 * Chooses the parser for an MSP from its reported software version. It returns null when the
 * version is below the minimum, so callers must check for null.
 */
using CoreLibrary;

namespace InterfaceToMSP430Library.MSPAPIs
{
    public class MSPAPIFactory
    {
        public readonly static double _minimumSoftwareVersion = 2.5;
        public static IMSPAPI CreateMSPAPI(double softwareVersion)
        {
            // For example, 2.5 returns MinimumMSPAPI("2.5"), while 2.4 returns null.
            if(softwareVersion >= _minimumSoftwareVersion)
            {
                return new MinimumMSPAPI(softwareVersion.ToString());
            }
            return null;
        }

        public static IMSPAPI CreateMinimumMSPAPI()
        {
            return new MinimumMSPAPI(_minimumSoftwareVersion.ToString());
        }
    }
}
