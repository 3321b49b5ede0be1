/*
 * Sends keys and characters as key down or up; CancelKeyStates returns a byte array that
 * RestoreKeyStates later takes back.
 */
using System;

using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
	public interface IWindowsKeyIssuer
	{
		void Issue(RawKeyInput input);
		void IssueKey(int vkey, bool keyup);
		void IssueCharacter(char ch, bool keyup);
		Byte[] CancelKeyStates();
		void RestoreKeyStates(Byte[] states);
	}
}
