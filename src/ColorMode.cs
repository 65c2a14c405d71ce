namespace bigui
{
    /// <summary>
    /// 色モード（bi.exe の -m に渡す名前）
    /// </summary>
    enum ColorMode
    {
        L,
        RGB,
        RGBA
    }
}
