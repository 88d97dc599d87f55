namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Has the same shape as AreaModyfication: an Area and a bool named color.
    /// </summary>
    public delegate void PrivacyMaskValChanged(Area area, bool color);
}
