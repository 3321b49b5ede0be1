/*
 * Parses a textual procedure declaration into a RemoteProc held by an Rpc object. Declare creates
 * the procedure and sets its return type. It then splits sArgs on commas and each argument on
 * spaces, running a small state machine per argument: optional direction keyword, name, optional
 * As, type from RemoteDataTypes or the runtime's user types, and a length for the VCHAR_P type.
 * Every parse failure deletes the new procedure before throwing. When a procedure with that alias
 * or name already exists, the new one replaces it only if the two declarations match.
 */
using System;

using ixrinia.Communications;
using ixrinia.Recognition;
using ixrinia.Utilities;
using ixrinia.Resources;

namespace ixrinia.ApplicationContext
{
    public static class RpcExtensions
    {
        #region Constant Fields and Structs

        /// <summary>
        /// One row of the type table: iCode becomes the parameter's type code, iLen its default
        /// size, and pszDescription is the type keyword matched in declarations.
        /// </summary>
        public struct REMOTEDATATYPE
        {
            public int iCode;
            public int iLen;
            public string pszDescription;

            public REMOTEDATATYPE(int typeCode, int size, string description)
            {
                iCode = typeCode;
                iLen = size;
                pszDescription = description;
            }
        };

        public class RemoteDataTypes
        {
            public RemoteDataTypes()
            {
            }

            /// <summary>
            /// Searched in order with a case-insensitive match on the description; for example,
            /// "long" gives code 4100 and size 4. Codes must be non-zero, because Declare treats 0
            /// as no match.
            /// </summary>
            public static REMOTEDATATYPE[] DataTypes = new REMOTEDATATYPE[]
            {
                new REMOTEDATATYPE( 4096,1,      "Byte" ),
		        new REMOTEDATATYPE( 2,4,    "Boolean" ),
                new REMOTEDATATYPE( 4098 ,2,   "Integer"),
		        new REMOTEDATATYPE( 4100 ,4,       "Long" ),
		        new REMOTEDATATYPE( 4102 ,4,    "Single" ),
		        new REMOTEDATATYPE( 5,8,    "Double" ),
                new REMOTEDATATYPE( 9,0,     "String"),
                new REMOTEDATATYPE( 14,0,	"WString"),
            };
        }

        #endregion

        #region Private States

        /// <summary>
        /// Per-argument parser states. REFERENCE takes a direction keyword or the name; NAME takes
        /// the name after a direction; TYPE skips As and takes a type; LENGTH takes a size; DONE
        /// rejects further tokens. Declare also compares against the literals 3 and 4, so these
        /// values must stay as they are.
        /// </summary>
        private const int STATE_REFERENCE = 0;
        private const int STATE_NAME = 1;
        private const int STATE_TYPE = 2;
        private const int STATE_DONE = 3;
        private const int STATE_LENGTH = 4;

        #endregion

        #region Method:  Declare
        /// <summary>
        /// Declare an RPC procedure definition
        /// </summary>
        public static void Declare(this Rpc rpc, ixrinia.Runtime.IRuntimeEnvironment runtimeEnvironment, string sLibrary, string sProcedure, string sAlias, string sReturns, string sArgs)
        {
            RemoteProc pSaveProc = null;
            RemoteProc pNewProc;

            // As an extension method, Declare can be called on a null rpc, which is reported as
            // InvalidOperationException before any lookup.
            if (rpc == null)
                throw new InvalidOperationException();
            // Do we already have a procedure of this name
            if (!String.IsNullOrEmpty(sAlias))
                pSaveProc = rpc.GetProc(sAlias);
            else
            if (!String.IsNullOrEmpty(sProcedure))
                pSaveProc = rpc.GetProc(sProcedure);
            // pSaveProc was looked up by alias when one is given, and by procedure name only
            // otherwise. A same-named procedure declared under a different alias is therefore not
            // found. A null from CreateProc is reported as CANNOT_DECLARE_PROC in both branches.
            if (pSaveProc != null)
            {
                // When a matching procedure exists, the new one gets a fixed literal as its name,
                // alias and library. It receives the real names only if it matches the existing
                // one at the end.
                if ((pNewProc = rpc.CreateProc("DL$47&#Gz", "DL$47&#Gz", "DL$47&#Gz")) == null)
                    throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CANNOT_DECLARE_PROC);
            }
            else if ((pNewProc = rpc.CreateProc(sProcedure, sAlias, sLibrary)) == null)
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CANNOT_DECLARE_PROC);
            // With no sReturns, iReturns keeps what CreateProc gave it, and that value still takes
            // part in the redeclaration comparison.
            if (!String.IsNullOrEmpty(sReturns))
                pNewProc.iReturns = new Objects.Value(sReturns);
            if (!String.IsNullOrEmpty(sArgs))
            {
                // OK, we have a valid set of args to go throug h
                string sArgsData = sArgs;
                // ptr1 marks where the next argument starts, and ptr2 marks the next token within
                // the current argument.
                StringIterator ptr1, ptr2;
                // ToCharArray copies sArgs, so the terminators the parser writes go into that
                // copy, not into sArgs.
                StringIterator pPtr = new StringIterator(sArgsData.ToCharArray(), 0);
                // Arguments are counted from zero, but errors report iParm + 1, so a fault in the
                // second argument reports 2.
                int iParm = 0;

                while (pPtr)
                {
                    string sName = string.Empty;
                    int iType = 0;
                    int state = 0;

                    // The comma ending this argument is overwritten with '\0' and ptr1 moves past
                    // it. With no comma left, ptr1 stays Null, and pPtr becomes Null after this
                    // argument.
                    if ((ptr1 = pPtr.Find(',')) != StringIterator.Null)
                    {
                        ptr1.Value = '\0';
                        ptr1++;
                    }
                    // Trim off end of string and spaces.
                    while ((char)pPtr != 0 && (char)pPtr <= 0x20)
                        pPtr++;

                    StringIterator ptr = pPtr;
                    // iSize starts at 0, is set from the type table, and may be overwritten by a
                    // length token. A user type leaves it at 0.
                    int iSize = 0;
                    bool bExtStr = false;
                    // iDir stays 0 when the argument has no Input, Output or InputOutput keyword.
                    int iDir = 0;

                    while (ptr)
                    {
                        if ((ptr2 = ptr.Find(' ')) != StringIterator.Null)
                        {
                            ptr2.Value = '\0';
                            ptr2++;
                        }
                        // Trim off ending blanks
                        while ((char)ptr != 0 && (char)ptr <= 0x20)
                            ptr++;
                        // Correction needed for DLROUTINE args that do not include AS
                        if (((char)ptr == 0))
                            ptr = ptr2;
                        else
                        {
                            // Example, "Input qty As Long". Input sets the direction and moves to
                            // NAME; qty becomes the name and moves to TYPE; As is skipped; Long
                            // sets code 4100 and size 4 and moves to DONE, or to LENGTH if that
                            // code were VCHAR_P.
                            switch (state)
                            {
                                case STATE_REFERENCE:
                                    {
                                        // Direction keywords are matched case-insensitively and
                                        // are accepted only as the first token.
                                        if (String.Compare("Input", ptr.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            iDir = RPCParameterDefinition.PRM_INPUT;
                                            state = STATE_NAME;
                                        }
                                        else if (String.Compare("Output", ptr.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            iDir = RPCParameterDefinition.PRM_OUTPUT;
                                            state = STATE_NAME;
                                        }
                                        else if (String.Compare("InputOutput", ptr.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            iDir = RPCParameterDefinition.PRM_INOUT;
                                            state = STATE_NAME;
                                        }
                                        else
                                        {
                                            if (String.Compare("Input", ptr.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                                            {
                                                // Cleanup return code on error
                                                rpc.DeleteProc(pNewProc);
                                                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CANNOT_DECLARE_ARGUMENT, sProcedure, System.Convert.ToString(iParm + 1));
                                            }
                                            else if (String.Compare("Output", ptr.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                                            {
                                                // Cleanup return code on error
                                                rpc.DeleteProc(pNewProc);
                                                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CANNOT_DECLARE_ARGUMENT, sProcedure, System.Convert.ToString(iParm + 1));
                                            }
                                            else if (String.Compare("InputOutput", ptr.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                                            {
                                                // Cleanup return code on error
                                                rpc.DeleteProc(pNewProc);
                                                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CANNOT_DECLARE_ARGUMENT, sProcedure, System.Convert.ToString(iParm + 1));
                                            }
                                            else if (String.Compare("As", ptr.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                                            {
                                                // Cleanup return code on error
                                                rpc.DeleteProc(pNewProc);
                                                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CANNOT_DECLARE_ARGUMENT, sProcedure, System.Convert.ToString(iParm + 1));
                                            }
                                            else
                                            {
                                                // Without a direction keyword, the first token other
                                                // than As is taken as the name and the parser jumps
                                                // to TYPE.
                                                sName = ptr.ToString();
                                                state = STATE_TYPE;
                                            }
                                        }
                                    }
                                    break;

                                // After a direction keyword, a second keyword or As in place of
                                // the name is an error.
                                case STATE_NAME:
                                    {
                                        if (String.Compare("Input", ptr.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            // Cleanup return code on error
                                            rpc.DeleteProc(pNewProc);
                                            throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CANNOT_DECLARE_ARGUMENT, sProcedure, System.Convert.ToString(iParm + 1));
                                        }
                                        else if (String.Compare("Output", ptr.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            // Cleanup return code on error
                                            rpc.DeleteProc(pNewProc);
                                            throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CANNOT_DECLARE_ARGUMENT, sProcedure, System.Convert.ToString(iParm + 1));
                                        }
                                        else if (String.Compare("InputOutput", ptr.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            // Cleanup return code on error
                                            rpc.DeleteProc(pNewProc);
                                            throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CANNOT_DECLARE_ARGUMENT, sProcedure, System.Convert.ToString(iParm + 1));
                                        }
                                        else if (String.Compare("As", ptr.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            // Cleanup return code on error
                                            rpc.DeleteProc(pNewProc);
                                            throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CANNOT_DECLARE_ARGUMENT, sProcedure, System.Convert.ToString(iParm + 1));
                                        }
                                        else
                                        {
                                            sName = ptr.ToString();
                                            state = STATE_TYPE;
                                        }
                                    }
                                    break;

                                // In TYPE a direction keyword is an error, and As is skipped
                                // without changing state. "qty As Long" and "qty Long" therefore
                                // give the same result.
                                case STATE_TYPE:
                                    {
                                        if (String.Compare("Input", ptr.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            // Cleanup return code on error
                                            rpc.DeleteProc(pNewProc);
                                            throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CANNOT_DECLARE_ARGUMENT, sProcedure, System.Convert.ToString(iParm + 1));
                                        }
                                        else if (String.Compare("Output", ptr.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            // Cleanup return code on error
                                            rpc.DeleteProc(pNewProc);
                                            throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CANNOT_DECLARE_ARGUMENT, sProcedure, System.Convert.ToString(iParm + 1));
                                        }
                                        else if (String.Compare("InputOutput", ptr.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            // Cleanup return code on error
                                            rpc.DeleteProc(pNewProc);
                                            throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CANNOT_DECLARE_ARGUMENT, sProcedure, System.Convert.ToString(iParm + 1));
                                        }
                                        else if (String.Compare("As", ptr.ToString(), StringComparison.OrdinalIgnoreCase) != 0)
                                        {
                                            iType = 0;
                                            // Built-in names are tried first, in table order; the
                                            // first match supplies both code and size.
                                            foreach (REMOTEDATATYPE type in RemoteDataTypes.DataTypes)
                                            {
                                                if (String.Compare(type.pszDescription, ptr.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                                                {
                                                    iType = type.iCode;
                                                    iSize = type.iLen;
                                                    break;
                                                }
                                            }
                                            // Only when no built-in type matched does a
                                            // user-defined type, found by case-insensitive name,
                                            // give code VSTRUCT, with the size left at 0.
                                            if ((iType == 0) && runtimeEnvironment.UserTypes.FindIgnoreCase(ptr.ToString()) != null)
                                                iType = ixrinia.Objects.ElementType.VSTRUCT;
                                            // Zero means neither lookup matched, which is why the
                                            // table's codes must be non-zero.
                                            if (iType == 0)
                                            {
                                                // Cleanup return code on error
                                                rpc.DeleteProc(pNewProc);
                                                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CANNOT_DECLARE_ARGUMENT, sProcedure, System.Convert.ToString(iParm + 1));
                                            }
                                            // Only VCHAR_P expects a length token next; every
                                            // other type finishes the argument. The literals 3 and
                                            // 4 are STATE_DONE and STATE_LENGTH.
                                            if (iType != ixrinia.Objects.ElementType.VCHAR_P)
                                                state = 3;
                                            else state = 4;
                                        }
                                    }
                                    break;

                                case STATE_LENGTH:
                                    {
                                        // A leading * sets bExtStr and is skipped. A bare * ends
                                        // the token and leaves the state at LENGTH with the table
                                        // size, which the final check still accepts.
                                        if ((char)ptr == '*')
                                        {
                                            bExtStr = true;
                                            ptr++;
                                            if ((char)ptr == 0)
                                                break;
                                        }
                                        // The length must be a positive integer. For example, *80
                                        // gives bExtStr true and size 80, while 0, -5 or abc are
                                        // rejected.
                                        if (!(Int32.TryParse(ptr.ToString(), out iSize) && iSize > 0))
                                        {
                                            rpc.DeleteProc(pNewProc);
                                            throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CANNOT_DECLARE_ARGUMENT, sProcedure, System.Convert.ToString(iParm + 1));
                                        }
                                        state = STATE_DONE;
                                    }
                                    break;

                                // Only DONE reaches here, so any token after the type or the
                                // length is rejected, as in "qty As Long extra".
                                default:
                                    {
                                        rpc.DeleteProc(pNewProc);
                                        throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CANNOT_DECLARE_ARGUMENT, sProcedure, System.Convert.ToString(iParm + 1));
                                    }
                            }
                            ptr = ptr2;
                        }
                    }
                    // An argument must end in DONE or LENGTH; stopping earlier, as in "Input qty"
                    // with no type, fails. Because LENGTH passes, a VCHAR_P argument without a
                    // length keeps the table size.
                    if (state < 3)
                    {
                        rpc.DeleteProc(pNewProc);
                        throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CANNOT_DECLARE_ARGUMENT, sProcedure, System.Convert.ToString(iParm + 1));
                    }
                    // iDir is narrowed to ushort. Definitions are appended, so parameter order
                    // follows the declaration.
                    RPCParameterDefinition pArgDef = new RPCParameterDefinition(sName, iType, iSize, (ushort)iDir, bExtStr);
                    pNewProc.pParmList.Add(pArgDef);
                    pPtr = ptr1;
                    iParm++;
                }
            }
                // With an existing procedure, the new definition is kept only if it repeats the
                // old one. That means the same return value, library and alias (null and empty
                // count as equal), an exactly equal procedure name and an equal parameter list.
                if (pSaveProc != null)
                {
                    // See if what we declared is the same except for certain entities
                    if ((pSaveProc.iReturns == pNewProc.iReturns) && ((pSaveProc.LibName ?? "") == (sLibrary ?? "")) && (pSaveProc.Name == sProcedure) && ((pSaveProc.Alias ?? "") == (sAlias ?? "")) && new RPCParameterList(pSaveProc.pParmList) == new RPCParameterList(pNewProc.pParmList))
                    {
                        // The old definition is removed, and the new one takes the real name. An
                        // empty alias or library is stored as null.
                        rpc.DeleteProc(pSaveProc); // Delete old one
                        // Get rid of stuff we do not need in the procedure definition
                        pNewProc.Name = sProcedure;
                        if (!String.IsNullOrEmpty(sAlias))
                            pNewProc.Alias = sAlias;
                        else pNewProc.Alias = null;
                        if (!String.IsNullOrEmpty(sLibrary))
                            pNewProc.LibName = sLibrary;
                        else pNewProc.LibName = null;
                    }
                    else
                    {
                        // On any difference both definitions are removed, so a conflicting
                        // redeclaration also drops the earlier procedure. The error names the
                        // alias when one was given, and the procedure otherwise.
                        rpc.DeleteProc(pNewProc);
                        rpc.DeleteProc(pSaveProc);
                        if (!String.IsNullOrEmpty(sAlias))
                            throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.METHOD_ALREADY_DECLARED, sAlias);
                        throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.METHOD_ALREADY_DECLARED, sProcedure);
                    }
                }
        }
        #endregion
    }
}
