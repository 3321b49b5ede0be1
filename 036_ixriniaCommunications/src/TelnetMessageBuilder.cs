/*
 * Splits an incoming Telnet byte stream into command messages and plain data blocks, and passes
 * each one, in stream order, to a caller's callback through either a synchronous or an awaiting
 * public method. Both methods walk one private iterator that moves a cursor over an internal
 * buffer or, when the configured size is zero or less, over the caller's own array. In buffered
 * mode the buffer and cursor persist across calls, so a command or block cut off at a read
 * boundary is finished once more bytes arrive. The cursor steps past a command only after its
 * callback returns, and the shared state is not locked.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    public class TelnetMessageBuilder
    {
        private const int MaxBufferSize = 4096;
        /// <summary>
        /// These are the minimum lengths for IAC plus a command, for IAC command option, and for
        /// IAC SB option suboption. A complete subnegotiation also needs IAC SE, which
        /// TryFindSubnegotiationContentsEnd checks.
        /// </summary>
        private const int MinTelnetMsgSize = 2;
        private const int MinTelnetCmdSize = 3;
        private const int MinTelnetSubNegotiationSize = 4;

        /// <summary>
        /// Holds the size given to the constructor. Zero or less makes ResizeBuffer read the
        /// caller's array in place on each call, and -1 also turns off data blocks, so the first
        /// plain byte ends processing.
        /// </summary>
        private readonly int m_BufferLength;
        private Buffer<byte> m_Buffer;
        private BufferIterator<byte> m_BufferIterator;
        private BufferIterator<byte> m_BufferEnd;

        private bool IsBuffering => m_BufferLength != -1;

        private struct TelnetMessage
        {
            public byte Command { get; set; }
            public byte CommandOption { get; set; }
            public byte SubOption { get; set; }
            public BufferIterator<byte> Data { get; set; }
            public int DataLength { get; set; }
        }

        private struct TelnetBlock
        {
            public byte[] Data { get; set; }
            public bool Complete { get; set; }
        }

        public TelnetMessageBuilder( int bufferSize = MaxBufferSize )
        {
            m_BufferLength = bufferSize;
        }

        public Task ProcessDataAsync( byte[] buffer, ProcessTelnetCommandAsync processTelnetCommandAsync, ProcessDataAsync processDataAsync, CancellationToken cancellationToken )
        {
            return ProcessDataAsync( buffer, buffer.Length, processTelnetCommandAsync, processDataAsync, cancellationToken );
        }

        /// <summary>
        /// Each callback is awaited before the next item is pulled. Commands and data therefore
        /// arrive in stream order, and a command's cursor advances only after its awaited callback
        /// finishes.
        /// </summary>
        public async Task ProcessDataAsync( byte[] buffer, int length, ProcessTelnetCommandAsync processTelnetCommandAsync, ProcessDataAsync processDataAsync, CancellationToken cancellationToken )
        {
            foreach ( var ( message, block ) in ProcessData( buffer, length ) )
            {
                if ( message.HasValue )
                {
                    await processTelnetCommandAsync.Invoke( message.Value.Command, message.Value.CommandOption, message.Value.SubOption, message.Value.Data, message.Value.DataLength, cancellationToken ).ConfigureAwait( false );
                }
                else if ( block.HasValue )
                {
                    await processDataAsync.Invoke( block.Value.Data, block.Value.Complete, cancellationToken ).ConfigureAwait( false );
                }
            }
        }

        public void ProcessData( byte[] buffer, ProcessTelnetCommand processTelnetCommand, ProcessData processData )
        {
            ProcessData( buffer, buffer.Length, processTelnetCommand, processData );
        }

        public void ProcessData( byte[] buffer, int length, ProcessTelnetCommand processTelnetCommand, ProcessData processData )
        {
            foreach ( var ( message, block ) in ProcessData( buffer, length ) )
            {
                if ( message.HasValue )
                {
                    processTelnetCommand.Invoke( message.Value.Command, message.Value.CommandOption, message.Value.SubOption, message.Value.Data, message.Value.DataLength );
                }
                else if ( block.HasValue )
                {
                    processData.Invoke( block.Value.Data, block.Value.Complete );
                }
            }
        }

        /// <summary>
        /// Each yielded pair carries exactly one of a message or a block. Stopping early leaves the
        /// cursor on the unread bytes, and in buffered mode the next call appends after them.
        /// </summary>
        private IEnumerable<(TelnetMessage? message, TelnetBlock? block)> ProcessData( byte[] buffer, int length )
        {
            ResizeBuffer( buffer, length );

            while ( m_BufferIterator < m_BufferEnd )
            {
                // A lone trailing byte, even plain data, waits for more input instead of being
                // delivered now.
                if ( m_BufferIterator.Remaining < MinTelnetMsgSize )
                {
                    yield break;
                }

                if ( m_BufferIterator.Remaining >= MinTelnetMsgSize && m_BufferIterator == TelnetCommand.IAC && ( m_BufferIterator + 1 ) != TelnetCommand.IAC )
                {
                    var aposCommand = m_BufferIterator;
                    var command = ( byte ) ( aposCommand + 1 );
                    aposCommand += MinTelnetMsgSize;

                    switch ( command )
                    {
                    // 2-byte telnet commands
                    case TelnetCommand.EOR:
                    case TelnetCommand.NOP:
                    case TelnetCommand.GO_AHEAD:
                        yield return ( new TelnetMessage {Command = command}, null );
                        // The cursor moves only when the consumer resumes the iterator, so if a
                        // callback throws, the command is still under the cursor for the next
                        // call.
                        m_BufferIterator = aposCommand;
                        continue;

                    // IAC DO | DONT | WILL | WONT * (3-Byte)
                    case TelnetCommand.WILL:
                    case TelnetCommand.WONT:
                    case TelnetCommand.DO:
                    case TelnetCommand.DONT:
                        // Stopping here leaves IAC under the cursor, so the whole command is read
                        // again once its option byte arrives.
                        if ( m_BufferIterator.Remaining < MinTelnetCmdSize )
                        {
                            yield break;
                        }

                        var commandOption = ( byte ) aposCommand++;
                        yield return ( new TelnetMessage {Command = command, CommandOption = commandOption}, null );
                        m_BufferIterator = aposCommand;
                        continue;

                    // Subnegotiation
                    case TelnetCommand.SB:
                        if ( m_BufferIterator.Remaining < MinTelnetSubNegotiationSize )
                        {
                            yield break;
                        }

                        var subnegotiationOption = ( byte ) aposCommand;
                        var subOption = ( byte ) ++aposCommand;
                        aposCommand++;

                        if ( !TryFindSubnegotiationContentsEnd( aposCommand, out var end ) )
                        {
                            yield break;
                        }

                        // Data points into the buffer rather than holding a copy, and doubled IACs
                        // in it stay as two bytes. DataLength drops the closing IAC SE: with data
                        // at position 4 and end at 8 after 'a' 'b' IAC SE, 8 - 4 - 2 = 2.
                        yield return
                        (
                            new TelnetMessage
                            {
                                Command       = command,
                                CommandOption = subnegotiationOption,
                                SubOption     = subOption,
                                Data          = aposCommand,
                                DataLength    = end.Position - aposCommand.Position - MinTelnetMsgSize
                            },
                            null
                        );
                        m_BufferIterator = end;
                        continue;

                    default:
                        // Any other command byte, including ARE_YOU_THERE, INTERRUPT_PROCESS and
                        // SE, is dropped together with its IAC, and no callback runs.
                        m_BufferIterator = aposCommand;
                        continue;
                    }
                }

                if ( IsBuffering )
                {
                    if ( m_BufferIterator.Remaining > 0 )
                    {
                        var block = BuildTelnetBlock();
                        yield return ( null, block );
                        // An incomplete block leaves the cursor where it was, so the next call
                        // delivers the same bytes again with the new ones after them.
                        if ( !block.Complete )
                        {
                            yield break;
                        }
                    }
                }
                else
                {
                    yield break;
                }
            }
        }

        private void ResizeBuffer( byte[] buffer, int length )
        {
            // With no internal buffer, the cursor is rebuilt over the caller's array on every
            // call, so bytes the previous call left unread are not kept.
            if ( m_BufferLength <= 0 )
            {
                m_BufferIterator = new BufferIterator<byte>( buffer );
                m_BufferEnd      = m_BufferIterator + length;
                return;
            }

            // The first call creates the buffer at the configured size. Later calls append after
            // the bytes already held, and the cursor stays where the last call left it.
            if ( null == m_BufferIterator )
            {
                var localBuffer = new byte[m_BufferLength];
                m_Buffer = new Buffer<byte>( localBuffer );
                m_Buffer.Add( buffer, length );
                m_BufferIterator = m_Buffer.Begin();
                m_BufferEnd      = m_BufferIterator + length;
            }
            else
            {
                m_Buffer.Add( buffer, length );
                m_BufferEnd = m_Buffer.End();
            }
        }

        /// <summary>
        /// Collects data up to the next IAC that is not doubled. The block counts as complete when
        /// that IAC is followed by a command byte such as EOR, and only then does the cursor move
        /// to the IAC, so the command is consumed in the next pass.
        /// </summary>
        private TelnetBlock BuildTelnetBlock()
        {
            BufferIterator<byte> nextIacIterator = null;

            if ( m_BufferIterator.Remaining > 1 )
            {
                if ( m_BufferIterator == TelnetCommand.IAC && ( m_BufferIterator + 1 ) == TelnetCommand.IAC )
                {
                    // Only a pair at the start of the block is cut to one byte, by moving the
                    // cursor onto its second IAC; pairs further in are copied with both bytes.
                    m_BufferIterator++;
                }

                // The search starts one byte on, so the IAC kept from a leading pair is not taken
                // as the terminator.
                nextIacIterator = ( m_BufferIterator + 1 ).Find( TelnetCommand.IAC, m_BufferIterator.Remaining - 1 );

                // Escaped IAC pairs inside the block are stepped over so they stay part of the data.
                while ( nextIacIterator != null && nextIacIterator.Remaining > 2 && ( nextIacIterator + 1 ) == TelnetCommand.IAC )
                {
                    nextIacIterator = ( nextIacIterator + 2 ).Find( TelnetCommand.IAC, nextIacIterator.Remaining - 2 );
                }
            }

            // A block is complete only when an IAC is followed by a byte that is not IAC. A block
            // that runs to the buffer end, or that has a pair in its last two bytes, waits for
            // more input.
            var isComplete = nextIacIterator != null && nextIacIterator.Remaining > 1 && ( nextIacIterator + 1 ) != TelnetCommand.IAC;

            var block = new TelnetBlock
            {
                Data = m_Buffer.SubArray( m_BufferIterator, nextIacIterator ?? m_BufferEnd ), Complete = isComplete
            };

            if ( nextIacIterator != null && isComplete )
            {
                m_BufferIterator = nextIacIterator;
            }

            return block;
        }

        /// <summary>
        /// Scans from the first data byte for IAC SE, stepping over doubled IACs. For 'a' IAC SE
        /// with three bytes left, 'a' sets skipBytes to 1, the loop stops, and the last two bytes
        /// match, so the end lands after SE. Any other lone IAC, or running out of bytes, returns
        /// false.
        /// </summary>
        private static bool TryFindSubnegotiationContentsEnd( BufferIterator<byte> startIterator, out BufferIterator<byte> endIterator )
        {
            var iterator  = startIterator;
            var skipBytes = 0;

            while ( iterator.Remaining > skipBytes + MinTelnetMsgSize )
            {
                if ( iterator + skipBytes == TelnetCommand.IAC )
                {
                    if ( ( iterator + skipBytes + 1 ) != TelnetCommand.IAC )
                    {
                        break;
                    }

                    skipBytes += MinTelnetMsgSize;
                }
                else
                {
                    skipBytes++;
                }
            }

            iterator += skipBytes;

            if ( iterator.Remaining >= MinTelnetMsgSize && iterator == TelnetCommand.IAC && ( iterator + 1 ) == TelnetCommand.SE )
            {
                iterator      += MinTelnetMsgSize;
                endIterator   =  iterator;
                return true;
            }

            endIterator = null;
            return false;

        }
    }
}
