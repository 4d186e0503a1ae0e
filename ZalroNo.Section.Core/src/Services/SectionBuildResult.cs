/*
 * Immutable record bundling a concrete section with its prestress artifacts.
 */
using ZalroNo.Section.Analysis;
namespace ZalroNo.Section.Core.Services;
public sealed record SectionBuildResult(ConcreteSection Section, PrestressArtifacts Artifacts);
