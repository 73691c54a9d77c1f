namespace CommUtil.MyControl
{
    /// <summary>
    /// Where ImageSwitch draws its current picture.
    /// </summary>
    public enum DrawImageModes
    {
        Image,
        Background
    }
}
