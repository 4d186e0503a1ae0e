namespace ZalroNo.Agent.Tests;

public class LabelsTests
{
    enum Side { Top, Bottom }

    sealed record Grade(string Label, string Name);

    [Theory]
    [InlineData("2,5", typeof(double), 2.5)]     // a comma reads as the decimal point
    [InlineData("9.6", typeof(double?), 9.6)]
    [InlineData("bottom", typeof(Side), Side.Bottom)] // enum names ignore case
    [InlineData("True", typeof(bool), true)]
    [InlineData("", typeof(int?), null)]          // empty clears a nullable
    [InlineData("empty", typeof(double?), null)]
    public void TryConvert_reads_the_typed_word(string word, Type type, object? expected)
    {
        Assert.True(Labels.TryConvert(word, type, out var converted, out var refusal));
        Assert.Null(refusal);
        Assert.Equal(expected, converted);
    }

    [Theory]
    [InlineData("abc", typeof(double?), "'abc' is not a Double")]
    [InlineData("", typeof(int), "'' is not a Int32")] // only a nullable can be cleared
    [InlineData("Left", typeof(Side), "'Left' is not a Side")]
    [InlineData("7", typeof(Side), "'7' is not a Side")]      // a number with no name of its own
    [InlineData("yes", typeof(bool), "'yes' is not a Boolean")]
    public void TryConvert_refuses_a_word_that_is_no_such_value(string word, Type type, string expected)
    {
        Assert.False(Labels.TryConvert(word, type, out _, out var refusal));
        Assert.Equal(expected, refusal);
    }

    [Fact]
    public void Pick_prefers_a_single_text_then_a_single_name()
    {
        var b500 = new Grade("Steel", "B500B");
        var s355 = new Grade("Steel", "S355");
        var c30 = new Grade("Concrete", "C30/37");
        object[] items = [b500, s355, c30];
        Assert.Equal([c30], Labels.Pick(items, "  concrete "));
        // Two read "Steel": the one named S355 is picked by its name, else both are returned.
        Assert.Equal([s355], Labels.Pick(items, "s355"));
        Assert.Equal([b500, s355], Labels.Pick(items, "Steel"));
        Assert.Empty(Labels.Pick(items, "Timber"));
        Assert.Equal("'Timber' is not one of: A | B", Labels.NoMatch("Timber", ["A", "B"], 0));
        Assert.Equal("'Steel' matches 2 choices", Labels.NoMatch("Steel", ["A", "B"], 2));
    }

    [Fact]
    public void Text_of_values_items_and_latex()
    {
        Assert.Equal("1.234568", Labels.Format(1.23456789)); // six decimals at most
        Assert.Equal("(empty)", Labels.Format(null));
        Assert.Equal("Steel", Labels.ItemText(new Grade("Steel", "S355"))); // Label comes before Name
        Assert.Equal("0.5", Labels.ItemText(0.5m));
        Assert.Equal("Weight_fill volume", Labels.Plain(@"\mathrm{Weight}_{fill\,volume}"));
    }

    [Fact]
    public void An_open_dialog_describes_its_text_and_answers()
    {
        var lines = new[] { "Save changes?" }.Concat(Enumerable.Range(1, 13).Select(i => $"line {i}")).ToList();
        var text = new OpenDialog("message box", "Save changes?", lines, ["Yes", "No"]).Describe();
        // The title heads the text once; twelve lines follow it at most.
        Assert.Equal("a dialog is open and waits for an answer (message box): Save changes?", text.Split('\n')[0].TrimEnd('\r'));
        Assert.Contains("  line 12", text);
        Assert.DoesNotContain("line 13", text);
        Assert.EndsWith("answer it with press: Yes | No", text);
        Assert.EndsWith("answer it with press: (no buttons found)", new OpenDialog("window", "T", [], []).Describe());
    }
}
