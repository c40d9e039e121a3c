/*
 * Three sbyte-backed modes; All is 0, which is what unset values hold.
 */
namespace ralmeVio.CMS
{
    public enum FileManagerMode: sbyte
    {
        All = 0,
        FilesManagement = 1,
        ImageGallery = 2,
    }

}
