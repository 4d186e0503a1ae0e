/*
 * Final and finishes-on camber at one place, with its span.
 */
namespace ZalroNo.Section.Member;

public sealed record JudgedDeflection(
   DeflectionPlace Place,
   double Span_m,
   MemberCamber Final,
   MemberCamber FinishesOn);
