namespace ZalroNo.Section.Core.State;

/// <summary>
/// What reading a project file came to: the project it opened, with the schema version the file
/// was written at, or the refusal that says why it could not be opened.
/// </summary>
public abstract record ProjectFileRead
{
    private ProjectFileRead()
    {
    }

    public sealed record Opened(ApplicationState State, int FileVersion) : ProjectFileRead;

    public sealed record Refused(string Title, string Message, string Detail) : ProjectFileRead;

    public T Match<T>(Func<ApplicationState, int, T> opened, Func<Refused, T> refused) => this switch
    {
        Opened o => opened(o.State, o.FileVersion),
        Refused r => refused(r),
    };

    public void Switch(Action<ApplicationState, int> opened, Action<Refused> refused)
    {
        switch (this)
        {
            case Opened o:
                opened(o.State, o.FileVersion);
                break;
            case Refused r:
                refused(r);
                break;
        }
    }
}
