/*
 * States of the update banner's action: None, Busy, Restart or Download.
 */
namespace ZalroNo.Desktop.ViewModels;

public enum UpdateBannerAction
{
    None = 0,
    Busy = 1,
    Restart = 2,
    Download = 3,
}
