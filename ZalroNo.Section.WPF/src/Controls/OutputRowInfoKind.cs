using ZalroNo.Section.WPF.Helpers;
using ZalroNo.UI.Controls;
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Controls
{
    /// Records behind a <see cref="ReportOutputRow"/>'s info button, one arm per kind.
    public enum OutputRowInfoKind
    {
        /// A bound <see cref="DerivationChain"/> — the report's Derivation blockquote idiom.
        Derivation,
        /// A bound <see cref="ProvenancePage"/> — the shared satellite-page provenance idiom.
        Provenance,
    }
}
