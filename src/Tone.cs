namespace TaldeVan
{
    /// <summary>
    /// Two speech styles, stored in settings and copied into Brain.
    /// </summary>
    public enum Tone { Polite, Casual }
}
