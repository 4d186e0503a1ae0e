/*
 * Five banner modes: update ready, warning, required, failed, downloading.
 */
namespace ZalroNo.UI.Controls;

public enum BannerMode { UpdateReady, UpdateWarning, UpdateRequired, UpdateFailed, UpdateDownloading }
