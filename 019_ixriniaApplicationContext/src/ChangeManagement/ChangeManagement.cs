/*
 * Declares the vocabulary for change tracking: the kinds of change, a revision's save state, and
 * tag string kinds. It also declares plain structs that group lists of added, removed and modified
 * items for a revision or a screen.
 */
using System.Collections.Generic;
using ixrinia.CIndex;
using ixrinia.Repository;

namespace ixrinia.ApplicationContext.ChangeManagement
{
	public enum ChangeType
	{
		ADD,    // TO openaccess repository
		REMOVE, // FROM openaccess repository
		TO,    // Previous script TO new script
		FROM	// Previous script FROM new script
	}

	public enum RevisionState
	{
		NOT_SAVED,
		SAVED
	}

	public enum TagStringType
	{
		FIXEDTEXT,
		EXPRESSION
	}

	/// <summary>
	/// The fields start out null, so code that reads them must check for null or assign them first.
	/// </summary>
	public struct FieldRevisionChanges
	{
		public List<Change> addedTo;
		public List<Change> removedFrom;
		public List<Revision.Modification> modifiedOn;
	}

	public struct ScreenChanges
	{
		public DiffBuilder<short>.ChangeList screenIDChanges;
		public DiffBuilder<short>.ChangeList screenChanges;
		public Dictionary<string, FieldChanges> fieldChanges;
	}

	/// <summary>
	/// It has the same shape as FieldRevisionChanges but is a separate type, so a value of one
	/// cannot be passed as the other.
	/// </summary>
	public struct ScrnIDRevisionChanges
	{
		public List<Change> addedTo;
		public List<Change> removedFrom;
		public List<Revision.Modification> modifiedOn;
	}
}
