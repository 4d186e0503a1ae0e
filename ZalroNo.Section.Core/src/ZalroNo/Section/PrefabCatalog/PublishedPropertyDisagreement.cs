namespace ZalroNo.Section.PrefabCatalog
{
    /// <summary>
    /// This holds only the finding text, which must be set on construction. Its content is not
    /// checked.
    /// </summary>
    public sealed record PublishedPropertyDisagreement
    {
        /// <summary>
        /// What the adjudication found, as the catalog wrote it down.
        /// Free text.
        /// </summary>
        public required string Finding { get; init; }
    }
}
