/*
 * Checks the two factory methods of PopupContent: Simple builds one step from a heading and a
 * LaTeX formula, and WithSteps takes a list of steps already made. Both leave the inputs empty.
 */
using ZalroNo.UI.Models;

namespace ZalroNo.UI.Tests;

public class PopupContentTests
{
    [Fact]
    public void Simple_holds_one_formula_step_that_opens_the_first_section()
    {
        var popup = PopupContent.Simple("Design strength", "EC2 3.1.6", @"f_{cd} = \frac{f_{ck}}{\gamma_c}",
            description: "Concrete", stepHeading: "Strength", titleSymbol: "f_{cd}");

        Assert.Equal(("Design strength", "f_{cd}", "EC2 3.1.6", "Concrete"),
            (popup.Title, popup.Symbol, popup.Reference, popup.Description));
        Assert.Empty(popup.Inputs);
        var step = Assert.Single(popup.Steps);
        // The single step pairs stepHeading with the formula and is marked as the first section.
        Assert.Equal(new CalculationStep("Strength", @"f_{cd} = \frac{f_{ck}}{\gamma_c}", IsFirstSection: true), step);
    }

    [Fact]
    public void WithSteps_keeps_the_steps_in_order_and_takes_no_inputs()
    {
        CalculationStep[] steps = [new("a", "x = 1"), new("b", "y = 2", IsFirstSection: true)];

        var popup = PopupContent.WithSteps("Title", "Ref", steps, titleSymbol: "s");

        // No description was passed, so Description is an empty string; titleSymbol becomes
        // Symbol.
        Assert.Equal(("Title", "s", "Ref", ""), (popup.Title, popup.Symbol, popup.Reference, popup.Description));
        Assert.Empty(popup.Inputs);
        // The steps come back in the same order with their own flags; here only the second step is
        // marked as a first section.
        Assert.Equal(steps, popup.Steps);
    }
}
