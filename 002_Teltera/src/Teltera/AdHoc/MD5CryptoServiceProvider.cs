/*
 * Gives MD5 a second name with a public parameterless constructor.
 */
namespace Teltera.AdHoc
{
    public class MD5CryptoServiceProvider : MD5
    {
        public MD5CryptoServiceProvider() : base()
        { }
    }
}
