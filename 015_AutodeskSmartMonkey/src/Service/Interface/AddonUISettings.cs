namespace Autodesk.SmartMonkey.Service.Interface
{
    /// <summary>The screen resolution the panel's sizes are laid out for.</summary>
    public static class AddonUISettings
    {
        public const float DefaultDpiX = 96f;
        public const float DefaultDpiY = 96f;
    }
}
