// Stand-in for the ADODB enumerations (ADODB interop, not available here): the members ixrinia
// uses, with ADO's values.
namespace ADODB
{
    public enum CursorTypeEnum
    {
        adOpenUnspecified = -1,
        adOpenForwardOnly = 0,
        adOpenKeyset = 1,
        adOpenDynamic = 2,
        adOpenStatic = 3
    }

    public enum LockTypeEnum
    {
        adLockUnspecified = -1,
        adLockReadOnly = 1,
        adLockPessimistic = 2,
        adLockOptimistic = 3,
        adLockBatchOptimistic = 4
    }

    /// <summary>
    /// ADO's enumeration also has connecting (2), executing (4) and fetching (8); they are missing
    /// here, but State is read as a plain int, so those bits still come through.
    /// </summary>
    public enum ObjectStateEnum
    {
        adStateClosed = 0,
        adStateOpen = 1
    }

    public enum CursorLocationEnum
    {
        adUseNone = 1,
        adUseServer = 2,
        adUseClient = 3
    }

    public enum CommandTypeEnum
    {
        adCmdUnspecified = -1,
        adCmdText = 1,
        adCmdTable = 2,
        adCmdStoredProc = 4,
        adCmdUnknown = 8,
        adCmdFile = 256,
        adCmdTableDirect = 512
    }

    public enum ConnectModeEnum
    {
        adModeUnknown = 0,
        adModeRead = 1,
        adModeWrite = 2,
        adModeReadWrite = 3,
        adModeShareDenyRead = 4,
        adModeShareDenyWrite = 8,
        adModeShareExclusive = 12,
        adModeShareDenyNone = 16,
        adModeRecursive = 4194304
    }

    public enum IsolationLevelEnum
    {
        adXactUnspecified = -1,
        adXactChaos = 16,
        adXactReadUncommitted = 256,
        adXactBrowse = 256,
        adXactCursorStability = 4096,
        adXactReadCommitted = 4096,
        adXactRepeatableRead = 65536,
        adXactSerializable = 1048576,
        adXactIsolated = 1048576
    }

    public enum XactAttributeEnum
    {
        adXactCommitRetaining = 131072,
        adXactAbortRetaining = 262144
    }

    public enum SchemaEnum
    {
        adSchemaColumns = 4,
        adSchemaIndexes = 12,
        adSchemaTables = 20
    }

    /// <summary>
    /// Type is cast through int without a check, so an ADO type that is not listed here, such as
    /// adGUID (72), comes back as an unnamed value.
    /// </summary>
    public enum DataTypeEnum
    {
        adEmpty = 0,
        adSmallInt = 2,
        adInteger = 3,
        adSingle = 4,
        adDouble = 5,
        adCurrency = 6,
        adDate = 7,
        adBSTR = 8,
        adBoolean = 11,
        adVariant = 12,
        adDecimal = 14,
        adBigInt = 20,
        adChar = 129,
        adWChar = 130,
        adNumeric = 131,
        adDBDate = 133,
        adDBTime = 134,
        adDBTimeStamp = 135,
        adVarChar = 200,
        adLongVarChar = 201,
        adVarWChar = 202,
        adLongVarWChar = 203,
        adBinary = 128,
        adVarBinary = 204,
        adLongVarBinary = 205
    }

    public enum CursorOptionEnum
    {
        adMovePrevious = 512,
        adIndex = 8388608,
        adSeek = 4194304,
        adAddNew = 16778240,
        adDelete = 16779264,
        adUpdate = 16809984
    }
}
