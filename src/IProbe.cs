namespace TaldeVan
{
    /// <summary>
    /// Source of window snapshots, read on each timer tick and click.
    /// </summary>
    public interface IProbe
    {
        Snapshot Read();
    }
}
