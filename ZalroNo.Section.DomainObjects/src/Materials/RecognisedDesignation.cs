namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// Every member is a required string, so an instance cannot be built with any of them left unset.
/// Equality compares all six values.
/// </summary>
public sealed record RecognisedDesignation
{
    // The standard designation exactly as printed on the product / mill test certificate.
    public required string Designation { get; init; }

    // Bundled library entry id.
    public required string LibraryId { get; init; }

    // Short, reader-facing description of the recognised material.
    public required string Summary { get; init; }

    // What the source document for this designation actually says.
    public required string WhatTheDocumentsSay { get; init; }

    // Related designations from the same family / standard.
    public required string RelatedDesignations { get; init; }

    // Editor-facing provenance note.
    public required string EditorSourceNote { get; init; }
}
