/*
 * Builds a WPF flow document from the parsed privacy notice and shows it in NoticeViewer. The
 * constructor loads the notice, sets the icon and title, then maps each block: headings become
 * bold 16-point paragraphs, paragraphs and bullet items go through Inlines, and other block types
 * become empty paragraphs. Link runs become hyperlinks whose navigation opens the URI through the
 * shell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace ZalroNo.UI.Dialogs;

/// <summary>
/// Dialog window showing the embedded privacy notice, as parsed by <see cref="PrivacyNoticeContent"/>.
/// </summary>
public partial class PrivacyNoticeWindow : Window
{
    public PrivacyNoticeWindow(string iconUri)
    {
        // InitializeComponent must run before NoticeViewer is assigned below.
        InitializeComponent();
        // RelativeOrAbsolute lets the caller pass either a relative or an absolute icon URI.
        Icon = new BitmapImage(new Uri(iconUri, UriKind.RelativeOrAbsolute));

        PrivacyNoticeDocument notice = PrivacyNoticeContent.Load();
        Title = notice.Title;

        FlowDocument document = new();
        foreach (PrivacyNoticeBlock block in notice.Blocks)
        {
            document.Blocks.Add(block switch
            {
                PrivacyNoticeHeading heading => new Paragraph(new Bold(new Run(heading.Text))) { FontSize = 16 },
                PrivacyNoticeParagraph paragraph => Inlines(new Paragraph(), paragraph.Runs),
                PrivacyNoticeBulletList list => Items(list),
                _ => new Paragraph(),
            });
        }

        NoticeViewer.Document = document;
    }

    private static List Items(PrivacyNoticeBulletList list)
    {
        List items = new() { MarkerStyle = TextMarkerStyle.Disc };
        foreach (IReadOnlyList<PrivacyNoticeRun> item in list.Items)
        {
            // Each item's runs fill one paragraph inside its own list item.
            items.ListItems.Add(new ListItem(Inlines(new Paragraph(), item)));
        }

        return items;
    }

    private static Paragraph Inlines(Paragraph paragraph, IReadOnlyList<PrivacyNoticeRun> runs)
    {
        foreach (PrivacyNoticeRun run in runs)
        {
            // Runs that are neither link nor text runs add nothing.
            if (run is PrivacyNoticeLinkRun link)
            {
                Hyperlink hyperlink = new(new Run(link.Text)) { NavigateUri = link.Target };
                // One static handler serves every hyperlink.
                hyperlink.RequestNavigate += OnRequestNavigate;
                paragraph.Inlines.Add(hyperlink);
            }
            else if (run is PrivacyNoticeTextRun text)
            {
                paragraph.Inlines.Add(new Run(text.Text));
            }
        }

        return paragraph;
    }

    private static void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // The mailto link opens in the shell's default mail handler.
        Process.Start(new ProcessStartInfo { FileName = e.Uri.AbsoluteUri, UseShellExecute = true });
        // Marking the event handled stops it routing further up the element tree.
        e.Handled = true;
    }
}
