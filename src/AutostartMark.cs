/*
 * Names three autostart mark states: None, Pending and Done.
 */
namespace TaldeVan
{
    public enum AutostartMark { None, Pending, Done }
}
