/*
 * Three sbyte-backed category kinds with explicit values 0 through 2.
 */
namespace ralmeVio.CMS
{
    public enum CategoryType: sbyte
    {
        Public = 0,
        Agents = 1,
        Listings = 2,
    }
}
