namespace FastFotoWin.PushButton
{
    /// <summary>
    /// How the program was launched: by the scanner's button, or normally.
    /// </summary>
    public struct DoubleLaunchParam
    {
        public bool isPushButtonLaunch;
    }
}
