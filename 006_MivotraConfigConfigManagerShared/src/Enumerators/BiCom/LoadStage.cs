namespace Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
public enum LoadStage : int
{
    Off = -1,
    ImagePipeFeatures = 0,
    ValuesRange = 1,
    TargetValue = 2,
    MinMax = 3,
    End = 4,
    // names the BiCom page loader uses for the stages above
    ls_none = Off,
    GetValuesRange = ValuesRange,
    GetMinMax = MinMax,
    GetTargetValue = TargetValue
}
