/*
 * Two note forms: a plain line or a callout.
 */
namespace ZalroNo.UI.Controls;

public enum NoteForm { Line, Callout }
