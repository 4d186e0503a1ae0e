/*
 * Models where a profile's figures were taken from as a closed choice of two kinds, a published
 * document or a supplied drawing, each with a publisher and a document name. Callers branch on the
 * kind through Match, which hands the instance to the one delegate for its own type, and read a
 * one-line reference through Citation. Equality and hashing compare the type first and then every
 * stored field. Two values of different kinds are therefore never equal, even with the same
 * publisher and document. ToString lists the stored fields and the citation through a chain of
 * PrintMembers calls, base fields first.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;

namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
///   Where a profile's figures come from: a published document or a drawing a supplier provided.
/// </summary>
public abstract record ProfileSource
{
    /// <summary>
    /// Equals and GetHashCode read these backing fields directly rather than going through the
    /// properties.
    /// </summary>
    private readonly string publisher;
    private readonly string document;

    /// <summary>
    /// Being private, this constructor lets only the two nested records derive, so Match's two
    /// delegates cover every concrete instance.
    /// </summary>
    private ProfileSource()
    {
    }

    /// <summary>
    ///   A name for the whole citation.
    /// </summary>
    public abstract string Citation { get; }

    /// <summary>
    /// Each subtype overrides this to call exactly one delegate with itself and return that
    /// delegate's result; the other delegate is never invoked.
    /// </summary>
    public abstract TResult Match<TResult>(Func<PublishedDocument, TResult> published,
                                           Func<SuppliedDrawing, TResult> supplied);

    /// <summary>Who printed the table.</summary>
    public required string Publisher { get => publisher;
                                       init => publisher = value; }

    public required string Document { get => document;
                                      init => document = value; }

    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.Append("ProfileSource");
        sb.Append(" { ");
        if (PrintMembers(sb))
        {
            sb.Append(' ');
        }

        sb.Append('}');

        return sb.ToString();
    }

    protected virtual bool PrintMembers(StringBuilder builder)
    {
        // Throws before the stack runs out, which guards against deep recursion when nested values
        // print themselves.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("Publisher = ");
        builder.Append(this.Publisher);
        builder.Append(", Document = ");
        builder.Append(this.Document);
        builder.Append(", Citation = ");
        // Citation is printed, but it is computed from the stored fields and takes no part in
        // Equals or GetHashCode.
        builder.Append(this.Citation);

        return true;
    }

    /// <summary>
    /// Folds the type contract, publisher and document into one hash by repeated multiply-and-add
    /// with the same constant; each subtype folds its own fields onto this result in the same way.
    /// </summary>
    public override int GetHashCode() => (EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.publisher)) * -1521134295
                                         + EqualityComparer<string>.Default.GetHashCode(this.document);

    public virtual bool Equals(ProfileSource? other)
    {
        // Comparing EqualityContract makes a PublishedDocument and a SuppliedDrawing unequal even
        // when their publisher and document match.
        return ReferenceEquals(this, other) ||
               (other is not null && this.EqualityContract == other.EqualityContract &&
                EqualityComparer<string>.Default.Equals(this.publisher, other.publisher) &&
                EqualityComparer<string>.Default.Equals(this.document, other.document));
    }

    /// <summary>A source whose numbers come from a published document.</summary>
    public sealed record PublishedDocument : ProfileSource
    {
        private readonly DateOnly documentDate;
        private readonly DateOnly retrievedOn;
        private readonly Uri      url;

        public PublishedDocument()
        {
        }

        /// <summary>
        /// Gives this kind its own contract, so base equality and hashing can tell it apart from
        /// the other kind.
        /// </summary>
        protected override Type EqualityContract => typeof(PublishedDocument);

        /// <summary>The date the publisher printed on the document.</summary>
        public required DateOnly DocumentDate { get => documentDate;
                                                init => documentDate = value; }

        /// <summary>The day the document was read.</summary>
        public required DateOnly RetrievedOn { get => retrievedOn;
                                               init => retrievedOn = value; }

        public required Uri Url { get => url;
                                  init => url = value; }

        /// <summary>
        /// Joins publisher, document and the printed date, then the retrieval date after
        /// "retrieved" in brackets, both formatted yyyy-MM-dd; the Url is left out.
        /// </summary>
        public override string Citation => $"{this.Publisher}, {this.Document}, "
                                           + $"{this.DocumentDate:yyyy-MM-dd} (retrieved {this.RetrievedOn:yyyy-MM-dd})";

        public override TResult Match<TResult>(Func<PublishedDocument, TResult> published,
                                               Func<SuppliedDrawing, TResult> supplied)
        {
            return published(this);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("PublishedDocument");
            sb.Append(" { ");
            if (this.PrintMembers(sb))
            {
                sb.Append(' ');
            }

            sb.Append('}');

            return sb.ToString();
        }

        protected override bool PrintMembers(StringBuilder builder)
        {
            // The base always reports that it wrote members, so a comma always separates its
            // fields from this type's fields.
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }

            builder.Append("DocumentDate = ");
            // DateOnly has no dedicated Append overload, so the dates take their default
            // formatting here rather than the yyyy-MM-dd form that Citation uses.
            builder.Append(this.DocumentDate);
            builder.Append(", RetrievedOn = ");
            builder.Append(this.RetrievedOn);
            builder.Append(", Url = ");
            builder.Append(this.Url);

            return true;
        }

        public override int GetHashCode() => ((base.GetHashCode() * -1521134295 + EqualityComparer<DateOnly>.Default.GetHashCode(this.documentDate))
                                              * -1521134295
                                              + EqualityComparer<DateOnly>.Default.GetHashCode(this.retrievedOn))
                                             * -1521134295
                                             + EqualityComparer<Uri>.Default.GetHashCode(this.url);

        public bool Equals(PublishedDocument? other)
        {
            // base.Equals already checks the contract, publisher and document; adding the dates
            // and the Url means equal values always have equal citations.
            return ReferenceEquals(this, other) ||
                   (base.Equals(other) && EqualityComparer<DateOnly>.Default.Equals(this.documentDate, other.documentDate) &&
                    EqualityComparer<DateOnly>.Default.Equals(this.retrievedOn, other.retrievedOn) &&
                    EqualityComparer<Uri>.Default.Equals(this.url, other.url));
        }

        /// <summary>
        /// SetsRequiredMembers marks that this constructor fills every required member without an
        /// object initializer; base(original) copies publisher and document, and the lines below
        /// copy the rest.
        /// </summary>
        [SetsRequiredMembers]
        private PublishedDocument(PublishedDocument original) : base(original)
        {
            this.documentDate = original.documentDate;
            this.retrievedOn  = original.retrievedOn;
            this.url          = original.url;
        }
    }

    /// <summary>A source the supplier provided as a drawing.</summary>
    public sealed record SuppliedDrawing : ProfileSource
    {
        private readonly string   sender;
        private readonly DateOnly receivedOn;

        public SuppliedDrawing()
        {
        }

        protected override Type EqualityContract => typeof(SuppliedDrawing);

        public required string   Sender { get => sender;
                                          init => sender = value; }

        public required DateOnly ReceivedOn { get => receivedOn;
                                              init => receivedOn = value; }

        /// <summary>
        /// Cites publisher, document and the receiving day as yyyy-MM-dd; Sender is stored and
        /// compared but does not appear in the citation.
        /// </summary>
        public override string Citation => $"{this.Publisher}, {this.Document}, collected {this.ReceivedOn:yyyy-MM-dd}";

        public override TResult Match<TResult>(Func<PublishedDocument, TResult> published,
                                               Func<SuppliedDrawing, TResult> supplied)
        {
            return supplied(this);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("SuppliedDrawing");
            sb.Append(" { ");
            if (this.PrintMembers(sb))
            {
                sb.Append(' ');
            }

            sb.Append('}');

            return sb.ToString();
        }

        protected override bool PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }

            builder.Append("Sender = ");
            builder.Append(this.Sender);
            builder.Append(", ReceivedOn = ");
            builder.Append(this.ReceivedOn);

            return true;
        }

        public override int GetHashCode() => (base.GetHashCode() * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.sender))
                                             * -1521134295
                                             + EqualityComparer<DateOnly>.Default.GetHashCode(this.receivedOn);

        public bool Equals(SuppliedDrawing? other)
        {
            // Adds sender and receiving day to the base comparison; the default string comparer
            // matches the sender ordinally and case-sensitively.
            return ReferenceEquals(this, other) ||
                   (base.Equals(other) && EqualityComparer<string>.Default.Equals(this.sender, other.sender) &&
                    EqualityComparer<DateOnly>.Default.Equals(this.receivedOn, other.receivedOn));
        }

        /// <summary>
        /// Copies every field of original, so the new value is equal to it.
        /// </summary>
        [SetsRequiredMembers]
        private SuppliedDrawing(SuppliedDrawing original) : base(original)
        {
            this.sender     = original.sender;
            this.receivedOn = original.receivedOn;
        }
    }
}
