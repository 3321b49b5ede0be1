using System;

namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// A macro or script held by the repository and run by the runtime.
    /// </summary>
    public interface IRunnable
    {
        string Key { get; }
        string Name { get; }
        string Group { get; }
        string Icon { get; }
        string Author { get; }
        string Company { get; }
        string Comments { get; }
        DateTime DateCreated { get; }
        DateTime DateModified { get; }
        string ModifiedBy { get; }
        string OriginalModifiedBy { get; }
        string ShortCutKey { get; }
        bool ShowInMenu { get; }
        bool IsScript { get; }
        bool IsLocal { get; }
    }
}
