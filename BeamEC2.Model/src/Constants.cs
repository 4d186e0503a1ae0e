/*
 * Holds shared compile-time constants and the final stage of the fluent beam builder. The stage
 * interfaces for calculation settings, loads and reinforcement all inherit IBeamCreationStage, so
 * Create can end the chain at any of them.
 */
using BeamEC2.Core.Domain.Geometry.Reinforcement;

namespace BeamEC2.Model
{
    public interface IBeamCreationStage
    {
        /// <summary>
        /// Ends the builder chain and returns the assembled model.
        /// </summary>
        BeamModel Create();
    }
    /// <summary>
    /// Colours are "#RRGGBB" hex strings. Because they are const, their values are compiled into
    /// calling assemblies, which must be rebuilt after any change.
    /// </summary>
    public static class Colors
    {
        public const string Red = "#F44336";
        public const string Green = "#4CAF50";
        public const string Blue = "#2196F3";
        public const string Orange = "#FF9800";
        public const string DarkOrange = "#F77336";
        public const string DarkViolet = "#9400D3";
        public const string Purple = "#800080";
        public const string Fuchsia = "#D9027D";
        public const string DarkGreen = "#006400";
        public const string BlueViolet = "#8A2BE2";
    }

    public static class Names
    {
        public const string CompanyName = "Contoso Engineering";
        public const string ProductName = "Beam EC2";


        public const string ProgID = "BeamEC2.WPF.exe";
        public const string WebsiteUrl = "https://www.contoso-engineering.example/";
        public const string PurchaseLicenseUrl = "https://www.contoso-engineering.example/";

        /// <summary>
        /// The value includes the leading dot, so comparisons must use extensions in that same
        /// form.
        /// </summary>
        public const string FileExtensionName = ".beam-ec2";
        public const string ExecutableName = "BeamEC2.exe";

        public const string CompanyInfoEmail = "info@contoso-engineering.example";

        public const string CompanySupportEmail = "support@contoso-engineering.example";
    }

    public static class ResourceConstants
    {
        /// <summary>
        /// These are WPF pack URIs, which resolve to resources built into the application assembly.
        /// </summary>
        public const string AppIcon = "pack://application:,,,/Resources/Icons/logo.png";
        public const string CompanyLogo200x100 = "pack://application:,,,/Resources/Images/CompanyLogo_200x100.png";
    }

    public static class Settings
    {
        /// <summary>
        /// The nested static classes give the qualified path
        /// Settings.Application.AutomaticUpdates.UpdateUrl.
        /// </summary>
        public static class Application
        {
            public static class AutomaticUpdates
            {
                public const string UpdateUrl = "https://updates.contoso-engineering.example/stable";
            }
        }
    }

    public static class Storage
    {
        /// <summary>
        /// Both values use the semicolon-separated key=value connection string format of Azure
        /// Storage. As const values, they are copied into every assembly that reads them.
        /// </summary>
        public const string ConnectionString =
            "DefaultEndpointsProtocol=https;AccountName=<storage-account-name>;AccountKey=<storage-account-key>;EndpointSuffix=core.windows.net";

        public const string ConnectionString2 =
            "DefaultEndpointsProtocol=https;AccountName=<storage-account-name>;AccountKey=<storage-account-key-2>;EndpointSuffix=core.windows.net";
    }
}
