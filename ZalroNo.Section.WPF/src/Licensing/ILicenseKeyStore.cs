namespace ZalroNo.Section.WPF.Licensing
{
    /// <summary>Persistence of the activated key.</summary>
    public interface ILicenseKeyStore
    {
        /// <summary>
        /// Nullable, so a store with nothing saved can report no key.
        /// </summary>
        string? Read();
        void Save(string licenseKey);
        void Clear();
    }
}
