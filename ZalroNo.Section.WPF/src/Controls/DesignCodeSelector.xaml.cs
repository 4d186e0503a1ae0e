/*
 * Holds the selector's code-behind, which syncs the flyout's selection marks with the chosen
 * design codes. Callers pass the selected annex, version and code values. The method then reaches
 * into the generated item visuals to set each checkmark and reference text directly, since these
 * are not bound.
 */
using System.Windows;
using System.Windows.Controls;

using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.UI.Helpers;
namespace ZalroNo.Section.WPF.Controls;
public partial class DesignCodeSelector
{
    public DesignCodeSelector()
    {
        InitializeComponent();
    }

    internal void UpdateFlyoutSelection(string selectedNACode, string selectedVersionCode, string selectedECCode)
    {
        // Only the exact strings "2004" and "2023" turn on a checkmark, so any other value hides
        // both.
        FlyoutEC2004Checkmark.Visibility = (selectedECCode == "2004").ToVisibility();
        FlyoutEC2023Checkmark.Visibility = (selectedECCode == "2023").ToVisibility();

        for (int i = 0; i < FlyoutNationalAnnexList.Items.Count; i++)
        {
            // Items with no generated container yet are skipped and keep their old visuals until
            // this method runs again.
            var container = FlyoutNationalAnnexList.ItemContainerGenerator.ContainerFromIndex(i) as ContentPresenter;
            if (container is null)
            {
                continue;
            }

            if (FlyoutNationalAnnexList.Items[i] is not NationalAnnexOption option)
            {
                continue;
            }

            var button = container.FindDescendant<Button>();
            if (button is null)
            {
                continue;
            }

            var checkmark = button.FindDescendant<Icon>("NACheckmark");
            bool isSelected = option.CountryCode == selectedNACode;
            if (checkmark is not null)
            {
                checkmark.Visibility = isSelected.ToVisibility();
            }

            var standardRef = button.FindDescendant<TextBlock>("StandardRefText");
            if (standardRef is not null)
            {
                // Only the selected annex shows the reference for the selected version. Every
                // other annex falls back to its plain StandardReference.
                standardRef.Text = isSelected ? option.ReferenceIn(selectedVersionCode) : option.StandardReference;
            }
        }
    }
}
