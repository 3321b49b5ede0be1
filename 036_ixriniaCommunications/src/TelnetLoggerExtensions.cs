/*
 * Adds ILogger helpers that turn a linear cursor into a row and column and, only when Trace
 * logging is on, pass sent or received bytes to a new TelnetMessageLogger behind a direction
 * arrow.
 */
using System.IO;
using System.Runtime.CompilerServices;

using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    public static class TelnetLoggerExtensions
    {
        private const string ReceivePrefix = "            <==";

        private const string SendPrefix = "            ==>";
        
        public static void DebugCursor( this ILogger logger, int cursor, int rows, int columns )
        {
            // Row and column are 1-based and assume row-major order: cursor 85 with 80 columns
            // gives Row(2), Column(6). A column count of zero throws DivideByZeroException.
            var row    = ( cursor / columns ) + 1;
            var column = ( cursor % columns ) + 1;
            logger.Debug( FormattableStringFactory.Create( "Cursor set: {0}, Row({1}), Column({2})", cursor, row, column ) );
        }

        public static void DebugSend( this ILogger logger, byte[] data )
        {
            DebugCommands( logger, SendPrefix, data, data.Length );
        }

        public static void DebugReceive( this ILogger logger, byte[] data, int length )
        {
            DebugCommands( logger, ReceivePrefix, data, length );
        }

        private static void DebugCommands( this ILogger logger, string prefix, byte[] data, int dataLength )
        {
            // This check comes before the message logger is built, so nothing is allocated when
            // Trace is off.
            if ( !logger.IsEnabled( LogLevel.Trace ) )
            {
                return;
            }

            var messageLogger = new TelnetMessageLogger( logger, enableBuffering: false );
            messageLogger.Log( prefix, data, dataLength );
        }
    }
}
