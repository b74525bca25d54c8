namespace TaldeVan
{
    /// <summary>
    /// Four bubble corners; the tray menu casts indexes 0–3 to these in order.
    /// </summary>
    public enum Corner { BottomRight, BottomLeft, TopRight, TopLeft }
}
