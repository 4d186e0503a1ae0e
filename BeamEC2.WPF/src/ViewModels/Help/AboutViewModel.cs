/*
 * Supplies the fixed values shown in the About dialog. The constructor sets the title, a version
 * string taken from the running build, the logo and icon resource URIs, and the contact details
 * once, and get-only properties expose them.
 */
using BeamEC2.Utilities.Helpers;
using ReactiveUI;
using Telemetry = ZalroNo.Telemetry.Telemetry;

namespace BeamEC2.WPF.ViewModels.Help;

public class AboutViewModel : ViewModelBase
{
    public string BuildDateTime { get; } = "Published 2026-11-21";

    public AboutViewModel() : base("")
    {
        CompanyLogoUri = "pack://application:,,,/Resources/Images/CompanyLogo_200x100.png";
        AppIcon = "pack://application:,,,/Resources/Icons/logo.png";
        Title = "Beam EC2";
        // ToString(3) keeps three version components, so the text reads like "v2.4.1".
        Version = "v" + VersionHelper.GetCurrentVersion().ToString(3);
        ContactEmail = "support@vendor.example";
        CopyrightUrl = "https://www.vendor.example/";
    }

    public string Version { get; }
    public string ContactEmail { get; }
    public string Copyright { get; }
    public string CopyrightUrl { get; }
    public string CompanyLogoUri { get; }
    public string AppIcon { get; }
}
