/*
 * Declares a Disposed event that implementers expose to their subscribers.
 */
using System;

namespace ZalroNo.UI;

public interface INotifyDisposed
{
    event EventHandler Disposed;
}
