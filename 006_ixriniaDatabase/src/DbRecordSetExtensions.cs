/*
 * Wraps record-set operations so that each returns true when the call completes and false when it
 * throws any exception; the exception itself is discarded, so callers learn nothing about why the
 * call failed.
 */
using System;

namespace ixrinia.Database;

public static class DbRecordSetExtensions
{
    public static bool TryMove(this IDbRecordSet recordSet, DBMoveOption moveOption)
    {
        try
        {
            recordSet.Move(moveOption);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static bool TryAddNew(this IDbRecordSet recordSet)
    {
        try
        {
            recordSet.AddNew();
            // After adding, the record set is moved to its last row. If that move throws, the
            // method returns false even though AddNew has already succeeded.
            recordSet.Move(DBMoveOption.LAST);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static bool TryUpdate(this IDbRecordSet recordSet)
    {
        try
        {
            recordSet.Update();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static bool TryCancelUpdate(this IDbRecordSet recordSet)
    {
        try
        {
            recordSet.CancelUpdate();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
    
    public static bool TryDelete(this IDbRecordSet recordSet)
    {
        try
        {
            recordSet.Delete();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
