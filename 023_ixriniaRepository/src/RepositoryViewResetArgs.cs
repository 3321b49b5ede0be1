/*
 * EventArgs subclass with no members; only its type distinguishes the event.
 */
using System;

namespace ixrinia.Repository;

public class RepositoryViewResetArgs : EventArgs
{
}
