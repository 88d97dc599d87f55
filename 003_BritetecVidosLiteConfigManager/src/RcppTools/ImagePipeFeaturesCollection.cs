/*
 * Decodes image pipeline feature flags and keeps one decoded set per descriptor number.
 * ImagePipeFeatures reads each flag as a single bit of bytes 0 to 8 through the base IsBitSet, in
 * the order received, because it does not override Set. ImagePipeFeaturesCollection creates an
 * entry for a descriptor on its first SetItem and later updates that same object in place.
 * SetItem, GetItem and the hash all lock the dictionary, and the hash sums the stored arrays' hash
 * codes into one value.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Unlike BiComDeviceCapabilities, the stored array is not reordered, so byte 0 is the first
    /// byte received. For byte 0 = 0x05, ImageDefog and Mirror are true and
    /// CustomizedExposureControl is false.
    /// </summary>
    public class ImagePipeFeatures : BiComCapabilitiesBase, IReflectionAware
    {
        public bool ImageDefog { get { return IsBitSet(0, 0x01);} }
        public bool CustomizedExposureControl { get { return IsBitSet(0, 0x02); } }
        public bool Mirror { get { return IsBitSet(0, 0x04); } }
        public bool VerticalFlip { get { return IsBitSet(0, 0x08); } }
        public bool LensWizard { get { return IsBitSet(0, 0x10); } }
        public bool P_irisPresent { get { return IsBitSet(0, 0x20); } }
        public bool P_irisSliderGrayedOut { get { return IsBitSet(0, 0x40); } }
        public bool FireMode { get { return IsBitSet(0, 0x80); } }
        public bool MotorizedBackFocus { get { return IsBitSet(1, 0x01); } }
        public bool SaturationControl { get { return IsBitSet(1, 0x02); } }
        public bool IRIlluminatorPresent { get { return IsBitSet(1, 0x04); } }
        public bool IlluminatorControl { get { return IsBitSet(1, 0x08); } }
        public bool BasicATWMode { get { return IsBitSet(1, 0x10); } }
        public bool IntelligentATWMode { get { return IsBitSet(1, 0x20); } }
        public bool RGBWeightedWhiteBalance { get { return IsBitSet(1, 0x40); } }
        public bool DNSwitchPointConfigurable { get { return IsBitSet(1, 0x80); } }
        public bool Fan { get { return IsBitSet(2, 0x01); } }
        public bool VLHDefaultShitter { get { return IsBitSet(2, 0x02); } }
        public bool FStopLensSupportInPropertyPage { get { return IsBitSet(2, 0x04); } }
        public bool FStopLensFeaturePresent { get { return IsBitSet(2, 0x08); } }
        public bool SharpnessSlider { get { return IsBitSet(2, 0x10); } }
        public bool IntelligentDNR { get { return IsBitSet(2, 0x20); } }
        public bool DayNightSwitch { get { return IsBitSet(2, 0x40); } }
        public bool SonSoxATWMode { get { return IsBitSet(2, 0x80); } }
        public bool WDR { get { return IsBitSet(3, 0x01); } }
        public bool UserModes { get { return IsBitSet(3, 0x02); } }
        public bool ZoomLens { get { return IsBitSet(3, 0x04); } }
        public bool IRCorrectedLens { get { return IsBitSet(3, 0x08); } }
        public bool BLC { get { return IsBitSet(3, 0x10); } }
        public bool IntelligentAE { get { return IsBitSet(3, 0x20); } }
        public bool ContrastEnhancement { get { return IsBitSet(3, 0x40); } }
        public bool ALCSlider { get { return IsBitSet(3, 0x80); } }
        public bool IntelligentDefogExtreme { get { return IsBitSet(4, 0x01); } }
        /// <summary>
        /// This flag and the byte 4 flags at 0x10 to 0x80 default to true, so a missing or short
        /// array reports them as set. FixedShutter does the same for byte 7.
        /// </summary>
        public bool ContrastEhancementControlGrayOut { get { return IsBitSet(4, 0x02, true); } }
        public bool AutoExposureControlSpeedSupported { get { return IsBitSet(4, 0x04); } }
        public bool AutoExposureMaxShutterSupported { get { return IsBitSet(4, 0x08); } }
        public bool AutoExposureMaxShutterGrayout { get { return IsBitSet(4, 0x10, true); } }
        public bool AutoExposureControlSpeedGrayout { get { return IsBitSet(4, 0x20, true); } }
        public bool IrisPrioritySliderGrayout { get { return IsBitSet(4, 0x40, true); } }
        public bool NightToDaySwitchoverLocked { get { return IsBitSet(4, 0x80, true); } }
        public bool IrisPrioritySlider { get { return IsBitSet(5, 0x01); } }
        /// <summary>
        /// Passes false explicitly, which matches the default, so unlike the byte 4 flags that
        /// default to true, it reads as clear when data is missing.
        /// </summary>
        public bool HighDynamicRangeModeControlGrayOut { get { return IsBitSet(5, 0x02, false); } }
        public bool IntelligentStreamingOffset { get { return IsBitSet(5, 0x04); } }
        public bool LensRotationPropertyUserSelectable { get { return IsBitSet(5, 0x08); } }
        public bool NonInterchangeableLens { get { return IsBitSet(5, 0x10); } }
        public bool HasTemperatureDependentFocus { get { return IsBitSet(5, 0x20); } }
        public bool HasRefocusCommand { get { return IsBitSet(5, 0x40); } }
        public bool HasManualColorTemperature { get { return IsBitSet(5, 0x80); } }
        public bool PanTiltHorizon { get { return IsBitSet(6, 0x01); } }
        public bool ExtremeHDR { get { return IsBitSet(6, 0x02); } }
        public bool DNSwitchWithoutAutomaticMode { get { return IsBitSet(6, 0x04); } }
        public bool SceneModes { get { return IsBitSet(6, 0x08); } }
        public bool SpatialNoiseSlider { get { return IsBitSet(6, 0x10); } }
        public bool TemporalNoiseSlider { get { return IsBitSet(6, 0x20); } }
        public bool ManualIrisPresetBased { get { return IsBitSet(6, 0x40); } }
        public bool MaxGaindB { get { return IsBitSet(6, 0x80); } }
        public bool FixedShutter { get { return IsBitSet(7, 0x01, true); } }
        public bool FluorescentPopUp { get { return IsBitSet(7, 0x02); } }
        public bool PIrisSupport { get { return IsBitSet(7, 0x04); } }
        public bool MaxGain { get { return IsBitSet(7, 0x08); } }
        public bool DefaultShutterControlGrayOut { get { return IsBitSet(7, 0x10); } }
        public bool FixedShutterModeControlGrayOut { get { return IsBitSet(7, 0x20); } }
        public bool SaturationControlSliderGrayOut { get { return IsBitSet(7, 0x40); } }
        public bool BacklightCompensationControlGrayOut { get { return IsBitSet(7, 0x80); } }
        /// <summary>
        /// Byte 8 carries only this flag here, so an array of 8 bytes or fewer reports it as false.
        /// </summary>
        public bool HideNightToDaySwitchoverControl { get { return IsBitSet(8, 0x01); } }
    }

    public class ImagePipeFeaturesCollection
    {
        /// <summary>
        /// Returns the dictionary itself, not a copy. Reads through it do not take the lock that
        /// the methods below use.
        /// </summary>
        public Dictionary<ushort, ImagePipeFeatures> Items { get { return m_imagePipeFeatures; } }
        private Dictionary<ushort,ImagePipeFeatures> m_imagePipeFeatures=new Dictionary<ushort,ImagePipeFeatures>();
        /// <summary>
        /// An existing entry is updated in place, so an ImagePipeFeatures returned earlier by
        /// GetItem sees the new array. Passing null sets its flags back to their defaults.
        /// </summary>
        public void SetItem(ushort numDescr, byte[] arr)
        {
            lock (m_imagePipeFeatures)
            {
                ImagePipeFeatures ipf;
                if (!m_imagePipeFeatures.TryGetValue(numDescr, out ipf))
                {
                    ipf = new ImagePipeFeatures();
                    m_imagePipeFeatures.Add(numDescr, ipf);
                }
                ipf.Set(arr);
            }
        }
        /// <summary>
        /// Returns null for a descriptor number never passed to SetItem.
        /// </summary>
        public ImagePipeFeatures GetItem(ushort numDescr)
        {
            lock (m_imagePipeFeatures)
            {
                ImagePipeFeatures ipf;
                if (m_imagePipeFeatures.TryGetValue(numDescr, out ipf))
                {
                    return ipf;
                }
            }
            return null;
        }
        /// <summary>
        /// Adds the hash code of each stored array and skips null arrays. Byte arrays hash by
        /// identity, so the total changes when SetItem stores a different array object, not when
        /// the bytes of the same array are altered. An empty collection gives 0.
        /// </summary>
        public int GeCollectiontHashCode()
        {
            int hc = 0;
            lock (m_imagePipeFeatures)
            {
                foreach(KeyValuePair<ushort,ImagePipeFeatures> ipf in m_imagePipeFeatures)
                {
                    if(ipf.Value.RawValue!=null)
                    {
                        hc += ipf.Value.RawValue.GetHashCode();
                    }
                }
            }
            return hc;
        }

    }
}
