/*
 * Declares a single-method contract for reverting edits that are still pending.
 */
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

using FluentValidation;
using FluentValidation.Results;

using Splat;

using ReactiveUI;

namespace BeamEC2.WPF.Extensions;

public interface IRevertPendingEdits { void RevertPendingEdits(); }
