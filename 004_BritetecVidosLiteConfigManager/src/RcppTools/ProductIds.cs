/*
 * Product IDs (IDevice.TypeInfo.ProductID) and firmware
 * package versions (IDevice.SWVersionInt) that VideoInputFormat tests for.
 * The code gives no values: the product IDs were chosen; the version is the build number the name gives.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public enum VCProductId
    {
        VCCC9010V_DNV = 0x7F01
    }

    public enum CP3ProductId
    {
        RTI_IP_7000 = 0x7F02
    }

    public enum FirmwarePkgTypeEn : uint
    {
        VCC_1912_MASTER_122 = 1912
    }
}
