using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ZalroNo.UI.Dialogs;

/// <summary>
/// One run inside a privacy-notice paragraph; either plain text or an inline link.
/// </summary>
public abstract record PrivacyNoticeRun;

/// <summary>Plain run inside a paragraph.</summary>
/// <param name="Text">Plain text content.</param>
public sealed record PrivacyNoticeTextRun(string Text) : PrivacyNoticeRun;

/// <summary>Inline link run pointing at the contact address.</summary>
/// <param name="Text">Visible link text.</param>
/// <param name="Target">Link target URI.</param>
public sealed record PrivacyNoticeLinkRun(string Text, Uri Target) : PrivacyNoticeRun;

/// <summary>
/// One block of the privacy-notice document; heading, paragraph, or bullet list.
/// </summary>
public abstract record PrivacyNoticeBlock;

/// <summary>Section heading.</summary>
/// <param name="Text">Heading text.</param>
public sealed record PrivacyNoticeHeading(string Text) : PrivacyNoticeBlock;

/// <summary>Body paragraph.</summary>
/// <param name="Runs">Ordered text and link runs.</param>
public sealed record PrivacyNoticeParagraph(IReadOnlyList<PrivacyNoticeRun> Runs) : PrivacyNoticeBlock;

/// <summary>Bullet list; each item is an ordered set of runs.</summary>
/// <param name="Items">Bullet items, each with ordered text and link runs.</param>
public sealed record PrivacyNoticeBulletList(IReadOnlyList<IReadOnlyList<PrivacyNoticeRun>> Items) : PrivacyNoticeBlock;

/// <summary>Parsed privacy notice, as produced by <see cref="PrivacyNoticeContent.Parse"/>.</summary>
/// <param name="Title">Document title, from the leading level-1 heading.</param>
/// <param name="Blocks">Body content in source order.</param>
public sealed record PrivacyNoticeDocument(string Title, IReadOnlyList<PrivacyNoticeBlock> Blocks);

/// <summary>
/// Loads and parses the embedded privacy-notice markdown.
/// </summary>
public static class PrivacyNoticeContent
{
    /// <summary>
    /// The manifest name is built from the default namespace, the folder path and the file name.
    /// Renaming or moving the file changes it, and ReadRawText then throws.
    /// </summary>
    private const string ResourceName = "ZalroNo.UI.Assets.privacy-desktop.md";
    private const string ContactEmail = "info@contact.example";
    /// <summary>
    /// This must stay equal to "mailto:" plus ContactEmail, because every link run pairs the two.
    /// </summary>
    private const string ContactMailto = "mailto:info@contact.example";

    /// <summary>
    /// Reads the raw embedded markdown.
    /// </summary>
    /// <returns>The raw markdown source text.</returns>
    public static string ReadRawText()
    {
        using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName)
            ?? throw new InvalidOperationException($"Embedded resource '{ResourceName}' was not found.");
        using StreamReader reader = new(stream);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Loads and parses the embedded privacy notice.
    /// </summary>
    /// <returns>The parsed document.</returns>
    public static PrivacyNoticeDocument Load() => Parse(ReadRawText());

    /// <summary>
    /// Parses markdown source into a <see cref="PrivacyNoticeDocument"/>; handles level-1 and
    /// level-2 headings and bullet items, and treats every other non-empty line as a paragraph.
    /// </summary>
    /// <param name="markdown">Raw markdown source.</param>
    /// <returns>The parsed document.</returns>
    internal static PrivacyNoticeDocument Parse(string markdown)
    {
        string title = string.Empty;
        List<PrivacyNoticeBlock> blocks = [];
        List<IReadOnlyList<PrivacyNoticeRun>> currentBullets = [];

        void FlushBullets()
        {
            if (currentBullets.Count > 0)
            {
                // ToArray copies the items because currentBullets is cleared and reused for the
                // next list.
                blocks.Add(new PrivacyNoticeBulletList(currentBullets.ToArray()));
                currentBullets.Clear();
            }
        }

        // Lone \r line endings are not split, so such text stays on one line.
        string[] lines = markdown.Replace("\r\n", "\n").Split('\n');
        foreach (string raw in lines)
        {
            // Trimming makes indented bullets such as "  - x" count as bullets, so nested lists
            // are flattened into a single level.
            string line = raw.Trim();
            // A blank line ends the current list. Two bullet groups separated by a blank line
            // become two separate list blocks.
            if (line.Length == 0)
            {
                FlushBullets();
                continue;
            }

            // Only "# " with a space counts as a heading; "#Title" becomes a paragraph. "## x"
            // never matches "# ", so the order of these checks does not matter.
            if (line.StartsWith("# ", StringComparison.Ordinal))
            {
                FlushBullets();
                // The title is not added to Blocks. A later level-1 heading overwrites it, and it
                // stays empty if the text has none.
                title = line[2..].Trim();
            }
            else if (line.StartsWith("## ", StringComparison.Ordinal))
            {
                FlushBullets();
                blocks.Add(new PrivacyNoticeHeading(line[3..].Trim()));
            }
            else if (line.StartsWith("- ", StringComparison.Ordinal))
            {
                // Bullets do not flush the list, so consecutive bullet lines accumulate into one
                // list block.
                currentBullets.Add(SplitRuns(line[2..].Trim()));
            }
            else
            {
                FlushBullets();
                // Each non-empty line becomes its own paragraph; wrapped source lines are not
                // joined.
                blocks.Add(new PrivacyNoticeParagraph(SplitRuns(line)));
            }
        }

        FlushBullets();
        return new PrivacyNoticeDocument(title, blocks);
    }

    /// <summary>
    /// Splits text into plain runs and link runs, recognizing only the fixed contact
    /// email as a link; every other character is plain text. This keeps the parser free
    /// of generic machinery the notice does not need.
    /// </summary>
    /// <param name="text">Text to split.</param>
    /// <returns>Ordered runs covering the full input text.</returns>
    private static IReadOnlyList<PrivacyNoticeRun> SplitRuns(string text)
    {
        List<PrivacyNoticeRun> runs = [];
        int index = 0;
        // Empty text yields an empty run list. For "Write to E today", where E is the contact
        // email, the result is text "Write to ", a link, and text " today".
        while (index < text.Length)
        {
            // The match is ordinal and case-sensitive, so a differently cased address stays plain
            // text.
            int emailIndex = text.IndexOf(ContactEmail, index, StringComparison.Ordinal);
            if (emailIndex < 0)
            {
                runs.Add(new PrivacyNoticeTextRun(text[index..]));
                break;
            }

            if (emailIndex > index)
            {
                runs.Add(new PrivacyNoticeTextRun(text[index..emailIndex]));
            }

            runs.Add(new PrivacyNoticeLinkRun(ContactEmail, new Uri(ContactMailto)));
            // Resuming after the match makes repeated addresses separate links, without overlap.
            // The loop moves forward only because ContactEmail is non-empty.
            index = emailIndex + ContactEmail.Length;
        }

        return runs;
    }
}
