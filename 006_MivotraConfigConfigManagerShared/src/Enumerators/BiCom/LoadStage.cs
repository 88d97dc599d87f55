namespace Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
public enum LoadStage : int
{
    Off = -1,
    ImagePipeFeatures = 0,
    ValuesRange = 1,
    TargetValue = 2
}
