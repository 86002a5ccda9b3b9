namespace BitmapToRegion
{
    /// <summary>
    /// Tells BitmapToRegion.Convert whether the colour key marks the pixels left out of the
    /// region (ColorKeyTransparent) or the only pixels kept (ColorKeyOpaque).
    /// </summary>
    public enum TransparencyMode
    {
        ColorKeyTransparent,
        ColorKeyOpaque
    }
}
