/*
 * Declares an enumeration with two values, JSESSION and DYWE.
 */
namespace EVLAVAN.HR.WebCrawlerZ
{
    public enum LoginMethod
    {
        /// <summary>
        /// First member, so value 0 and the enum's default.
        /// </summary>
        JSESSION,
        DYWE
    }
}
