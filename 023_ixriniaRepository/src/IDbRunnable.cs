/*
 * Combines the stored-item, lock, cloning, copying and ordering contracts for runnable items, and
 * adds the underlying DbItem and a writable Name.
 */
using ixrinia.Repository.CIndex;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using System;


namespace ixrinia.Repository
{
	public interface IDbRunnable : IPairedDbItem, ICIndexDbItem, ILockState, IRunnable, IComparable, ICloneable, ICopyable
	{
		DbItem InternalDbItem { get; }
		
		string Name			{ get; set; }
	}
}
