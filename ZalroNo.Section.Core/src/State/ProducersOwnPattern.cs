/*
 * Records whether a drawing names who makes a pattern's strand, as a closed pair of cases; the
 * "statement" property selects NotStated or Stated in JSON, and Stated holds a trimmed, non-blank
 * producer name.
 */
using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Whether a drawing says who makes the strand a pattern describes.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "statement")]
[JsonDerivedType(typeof(NotStated), "notStated")]
[JsonDerivedType(typeof(Stated), "stated")]
public abstract record ProducersOwnPattern
{
    /// <summary>
    /// Only the nested records can call this private constructor, so these two cases are the only
    /// ones.
    /// </summary>
    private ProducersOwnPattern() { }

    public sealed record NotStated
        : ProducersOwnPattern
    {
    }

    public sealed record Stated
        : ProducersOwnPattern
    {
        private readonly string _producer = "";

        public required string Producer
        {
            get => _producer;
            init
            {
                // A null, empty or whitespace-only name throws, so a Stated value cannot be built
                // without a producer; a name like "  X  " is stored as "X".
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("A strand pattern stated as the producer's own names the producer.", nameof(Producer));

                _producer = value.Trim();
            }
        }
    }
}
