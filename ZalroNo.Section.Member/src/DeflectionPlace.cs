/*
 * Closed set of places on a member where deflection is judged, each giving a phrase for camber
 * text.
 */
namespace ZalroNo.Section.Member;

public abstract record DeflectionPlace {
   /// <summary>
   /// Private, so only the nested records can derive.
   /// </summary>
   private DeflectionPlace() {
   }

   public sealed record Midspan : DeflectionPlace;

   public sealed record LeftTip : DeflectionPlace;

   public sealed record RightTip : DeflectionPlace;

   public string At =>
      this switch {
         Midspan  => "at midspan",
         LeftTip  => "at the left end",
         RightTip => "at the right end"
      };
}
