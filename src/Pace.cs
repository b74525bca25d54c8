namespace TaldeVan
{
    /// <summary>
    /// Three remark frequencies, picked in the tray menu and passed to Brain.
    /// </summary>
    public enum Pace { Rare, Normal, Often }
}
