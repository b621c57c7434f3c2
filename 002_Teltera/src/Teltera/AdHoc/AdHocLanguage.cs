/*
 * Enumerates the languages the component can be set to. The members carry explicit, non-contiguous
 * hex values, so integer casts and any stored numbers depend on these exact codes. A new member
 * must take an unused value rather than follow the last one.
 */
namespace Teltera.AdHoc {
    #region Interfaces
    public enum AdHocLanguage {
        /// <summary>
        /// Zero is the enum's default, so an uninitialized AdHocLanguage reads as Unknown.
        /// </summary>
        Unknown = 0x00,
        Arabic = 0x01,
        Bulgarian = 0x02,
        ChineseTaiwan = 0x03,
        German = 0x06,
        English = 0x08,
        EnglishGB = 0x09,
        French = 0x0A,
        FrenchCanadian = 0x0B,
        Italian = 0x0E,
        Japanese = 0x0F,
        Korean = 0x10,
        Russian = 0x16,
        Hindi = 0x2D,
        ChinesePeoplesRepublicofChina = 0x40,
        Portuguese = 0x48,
        Spanish = 0x4F,
        Dutch = 0x80,
        Croatian = 0x81,
        Czech = 0x82,
        Danish = 0x83,
        Estonian = 0x85,
        Finnish = 0x86,
        Greek = 0x87,
        Hebrew = 0x88,
        Hungarian = 0x89,
        Icelandic = 0x8A,
        Latvian = 0x8B,
        Lithuanian = 0x8C,
        Macedonian = 0x8D,
        Norwegian = 0x8E,
        Polish = 0x8F,
        Romanian = 0x90,
        Serbian = 0x91,
        Slovenian = 0x92,
        Swedish = 0x93,
        Turkish = 0x94,
        Ukrainian = 0x95,
    }
    #endregion //Interfaces
}
