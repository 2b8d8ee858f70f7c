namespace Sims3.UI
{
    #region Attributes
    /// <summary>
    /// List options for screen grabs
    /// </summary>
    public enum ScreenGrabType : uint
    {
        /// <summary>
        /// For Paintings
        /// PNG, 1024x1024
        /// </summary>
        Painting = 0x6BC0148,

        /// <summary>
        /// For cell phones
        /// 640x480
        /// </summary>
        CellPhonePhotography = 0xF59E10BB,

        /// <summary>
        /// For poster frames
        /// 512x480
        /// </summary>
        Photography = 0x87FE8A0,

        /// <summary>
        /// For game map thumbnails
        /// BMP, 256x256
        /// </summary>
        Snapshot = 0xAFCDFD0,

        /// <summary>
        /// For house description thumbnails. Humans need portions of the screen chopped off (head and feet), pets don't need as much chopping off.
        /// JPG, 512x512
        /// </summary>
        Sketch = 0xDD9165BC
    } 
    #endregion
}
