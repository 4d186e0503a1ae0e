namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
///     An alternative name by which a document calls a steel grade.
/// </summary>
public sealed record GradeAlias
{
    /// <summary>
    ///     The name exactly as the source prints it — <c>"B500"</c>, not <c>"B500A"</c>, unless the source says
    ///     <c>"B500A"</c>.
    /// </summary>
    public required string Designation { get; init; }

    /// <summary>
    ///     The grade the name denotes.
    /// </summary>
    public required string GradeName { get; init; }

    /// <summary>
    ///     The English rendering of the designation's meaning in the document.
    /// </summary>
    public required string Summary { get; init; }

    /// <summary>
    ///     The exact words of the document, quoted verbatim.
    /// </summary>
    public required string WhatTheDocumentsSay { get; init; }
}
