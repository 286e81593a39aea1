/*
 * Holds only string constants of vCard text: the property names, the type parameters that qualify
 * them, and the escaped forms of characters that have meaning in a value.
 */
namespace was.std.android.contacts.data;

/// <summary>
/// Property names, type parameters and escapes of the vCard text format that VCardReader matches.
/// </summary>
public static class VCFConstants
{
    // A line ending in this character continues on the next line.
    public const string BreakedLongLineEndPattern = "=";
    /// <summary>
    /// Splits a content line's name and parameters from its value, as in TEL;CELL:12345.
    /// </summary>
    public const string VALUE_DELIMITER = ":";

    /// <summary>
    /// Each pair below gives a character with meaning in vCard text and the form it takes inside a
    /// value, with a backslash before it: a value a,b is written a\,b.
    /// </summary>
    public const string ESCAPE_CHAR = "\\";
    public const string ENCODED_ESCAPE_CHAR = "\\\\";
    public const string COMMA = ",";
    public const string ENCODED_COMMA = "\\,";
    public const string SEMICOLON = ";";
    public const string ENCODED_SEMICOLON = "\\;";

    /// <summary>
    /// BEGIN and END open and close a card, as in the lines BEGIN:VCARD and END:VCARD.
    /// </summary>
    public const string BEGIN = "BEGIN";
    public const string END = "END";
    public const string CATEGORIES = "CATEGORIES";
    // The formatted name, which VCardWriter writes as FN.
    public const string NAME = "FN";
    public const string N = "N";
    public const string LABEL = "LABEL";
    public const string TEL = "TEL";
    public const string EMAIL = "EMAIL";
    public const string ADR = "ADR";
    public const string URL = "URL";
    public const string NICKNAME = "NICKNAME";
    public const string TITLE = "TITLE";
    public const string ORG = "ORG";
    public const string NOTE = "NOTE";
    public const string IMPP = "IMPP";
    public const string ROLE = "ROLE";
    public const string SORT_STRING = "SORT-STRING";
    public const string UID = "UID";
    public const string X_TWITTER = "X-TWITTER";
    public const string X_MASTODON = "X-MASTODON";
    public const string X_XMPP = "X-XMPP";
    /// <summary>
    /// Names with an X- prefix are extension properties outside the base vCard set.
    /// </summary>
    public const string X_ANDROID_CUSTOM = "X-ANDROID-CUSTOM";

    /// <summary>
    /// Type parameters that qualify an ADR property, such as ADR;HOME.
    /// </summary>
    public const string LOCATION_DOM = "DOM";
    public const string LOCATION_INTL = "INTL";
    public const string LOCATION_POSTAL = "POSTAL";
    public const string LOCATION_PARCEL = "PARCEL";
    public const string LOCATION_HOME = "HOME";
    public const string LOCATION_WORK = "WORK";

    /// <summary>
    /// Type parameters that qualify a TEL property, such as TEL;CELL or TEL;FAX.
    /// </summary>
    public const string TEL_VMSG = "MSG";
    public const string TEL_CAR = "CAR";
    public const string TEL_VOICE = "VOICE";
    public const string TEL_FAX = "FAX";
    public const string TEL_CELL = "CELL";
    public const string TEL_VIDEO = "VIDEO";
    public const string TEL_PAGER = "PAGER";
    public const string TEL_BBS = "BBS";
    public const string TEL_MODEM = "MODEM";
    public const string TEL_ISDN = "ISDN";
    public const string TEL_PCS = "PCS";

    // The preferred-address parameter.
    public const string EMAIL_IETF = "PREF";
    public const string EMAIL_INTERNET = "INTERNET";
    public const string EMAIL_X400 = "X400";
}
