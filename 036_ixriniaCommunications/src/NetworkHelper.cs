using System;
using System.Net;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    /// <summary>
    /// Provides helper functions to network nodes for converting from host to network format and vice versa.
    /// </summary>
    public static class NetworkHelper
    {
        /// <summary>
        /// Converts short from host to network byte order.
        /// </summary>
        /// <param name="sValue">The value to convert.</param>
        /// <returns>The converted value.</returns>
        public static short HostToNetworkOrder(short sValue)
        {
            // Network order is big-endian: on a little-endian machine 0x0102 becomes 0x0201.
            // Errors are rethrown as the library's runtime exception, carrying the message only.
            try
            {
                return IPAddress.HostToNetworkOrder(sValue);
            }
            catch (Exception ex)
            {
                throw new NewlookRuntimeException(ex.Message);
            }
        }

        /// <summary>
        /// Converts integer from host to network byte order.
        /// </summary>
        /// <param name="iValue">The value to convert.</param>
        /// <returns>The converted value.</returns>
        public static int HostToNetworkOrder(int iValue)
        {
            // Same rethrow as the short overload; the inner exception and its stack are not kept.
            try
            {
                return IPAddress.HostToNetworkOrder(iValue);
            }
            catch (Exception ex)
            {
                throw new NewlookRuntimeException(ex.Message);
            }
        }

        /// <summary>
        /// Converts short from network to host byte order.
        /// </summary>
        /// <param name="sValue">The value to convert.</param>
        /// <returns>The converted value.</returns>
        public static short NetworkToHostOrder(short sValue)
        {
            // Reverses HostToNetworkOrder. Errors are rethrown with the message only.
            try
            {
                return IPAddress.NetworkToHostOrder(sValue);
            }
            catch (Exception ex)
            {
                throw new NewlookRuntimeException(ex.Message);
            }
        }

        /// <summary>
        /// Converts integer from network to host byte order.
        /// </summary>
        /// <param name="iValue">The value to convert.</param>
        /// <returns>The converted value.</returns>
        public static int NetworkToHostOrder(int iValue)
        {
            // Same byte swap and rethrow as the short overload.
            try
            {
                return IPAddress.NetworkToHostOrder(iValue);
            }
            catch (Exception ex)
            {
                throw new NewlookRuntimeException(ex.Message);
            }
        }
    }
}
