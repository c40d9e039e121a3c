namespace ralmeVio.CMS
{
    /// <summary>
    /// This enum contains all available types of Static Contents in the System
    /// </summary>
    public enum ContentType: sbyte
    {
        /// <summary>
        /// The sbyte backing limits codes to at most 127.
        /// </summary>
        ImageGif = 0,
        ImageJpeg = 1,
        PDF = 2,
        DOC = 3,
        Text = 4,
        VideoWmv = 5,
        VideoMov = 6,
        XmlStyleSheet = 7,
        /// <summary>
        /// Set apart from the contiguous codes 0 to 7, leaving room for more specific types.
        /// </summary>
        GenericFile = 100,
    }

}
