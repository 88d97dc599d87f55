/*
 * Numbers the BiCom sub-components from 0 to 10; value 0 is the currently active sub-component
 * entry.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
public enum BiComSubComponentEn : int
{
    CurrentActiveSubcomp = 0,
    SystemController = 1,
    SystemCBootloader = 2,
    Camera = 3,
    FPGA = 4,
    ExtCommunication = 5,
    LanguageLoader = 6,
    VCA = 7,
    VCABootloader = 8,
    CMCApp = 9,
    CMCBoot = 10,
};
