namespace was.droidtransfer.features.music;

/// <summary>
/// Request names the feature page sends around a copy to the PC, telling the phone's file service
/// that single files are being transferred.
/// </summary>
internal static class Const
{
    // The phone's names for this request and its parameter are not known: these two
    // values are placeholders spelled after the constants' names.
    public const string DroidTransferFsRemoteFeaturesTopic = "DroidTransferFsRemoteFeatures";
    public const string DroidTransferFsRemoteFeaturesIsSingleFileTransferParam = "IsSingleFileTransfer";

    /// <summary>
    /// The connected animation that carries an album cover between the album list and its detail page.
    /// </summary>
    public const string CONNECTED_ANIMATION_KEY_ALBUM = "AlbumCoverAnimation";
}

/// <summary>
/// The trial allowance key music spends: the "media" key the app initialises TokenAllowance with.
/// </summary>
internal static class TokenAllowanceManager
{
    public const string MusicCopyToPhoneLicenseKey = "media";
}

/// <summary>
/// The phone's folder that music synced from a PC folder is sent to, and its subfolder for the source's files.
/// </summary>
internal static class PhoneFeature
{
    public const string SENDATOANDROIDTEXT = "Send to Android";
}

internal static class WindowsFeature
{
    public const string SAVEFROMSOURCETEXT = "Save from source";
}
