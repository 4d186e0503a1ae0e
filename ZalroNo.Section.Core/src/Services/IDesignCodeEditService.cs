using System;

using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services;

/// <summary>Applies an edit to the design code.</summary>
public interface IDesignCodeEditService {
    /// <summary>
    /// transform maps the current design code to the edited one; edit describes the change.
    /// </summary>
    void Apply(EditDescriptor edit, Func<DesignCodeState, DesignCodeState> transform);
}
