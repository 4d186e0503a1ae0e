using System;
using System.Windows;
using System.Windows.Media;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>The hover cursor shared by the member views: one 2 dp ink line.</summary>
public static class MemberCursor
{
   /// <summary>The theme key of the one cursor brush.</summary>
   public const string BrushKey = "SelectionMarkBrush";

   /// <summary>The line's stroke, in DIPs.</summary>
   public const double Stroke = 2d;

   /// <summary>The halo around it: paper, 2 dp each side.</summary>
   public const double HaloStroke = 2d * 2d;

   /// <summary>Inks a consumer's cursor brush with the shared one.</summary>
   public static void Inks(FrameworkElement view, DependencyProperty brush) =>
      view.SetResourceReference(brush, BrushKey);

   /// <summary>Rounds onto the device pixel grid, so the 2 dp line is two full pixels wide.</summary>
   public static double Snapped(double x) => Math.Round(x);

   /// <summary>The frozen cursor pen.</summary>
   public static Pen Pen(Brush ink) => Frozen(new Pen(ink, Stroke));

   /// <summary>The frozen halo pen.</summary>
   public static Pen Halo(Brush paper) => Frozen(new Pen(paper, HaloStroke));

   /// <summary>
   /// Every call makes a new pen. Freezing it makes it read-only, so render passes can share it
   /// without change tracking.
   /// </summary>
   private static Pen Frozen(Pen pen)
   {
      pen.Freeze();
      return pen;
   }
}
