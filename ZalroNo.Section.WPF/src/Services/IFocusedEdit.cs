namespace ZalroNo.Section.WPF.Services
{
    /// <summary>A view whose focused numeric field may hold an in-progress edit that can be
    /// committed on demand.</summary>
    public interface IFocusedEdit
    {
        /// <summary>
        /// Commits the in-progress value a focused numeric field owns. Returns whether the
        /// commit went through without being refused; false too when there is no focused
        /// edit here.
        /// </summary>
        bool TryCommitUnlessRefused();
    }
}
