using System;
using System.Net.Sockets;

namespace Aras.ES.Common.Communication
{
    /// <summary>
    /// Provides TCP/IP client service.
    /// </summary>
    /// <remarks>
    /// Use this interface to connect to the remote host and create a bidirectional communication channel to this host.
    /// </remarks>
    public interface ISocketClient
    {
        /// <summary>
        /// Gets underlying <see cref="Socket"/> instance.
        /// </summary>
        Socket Socket { get; }

        /// <summary>
        /// Gets a value indicating whether underlying <see cref="Socket"/> is connected.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Gets or sets the maximum interval of time before communication fails for <see cref="Socket"/> instance.
        /// </summary>
        int SendReceiveTimeout { get; set; }

        /// <summary>
        /// Connects to the remote host.
        /// </summary>
        /// <exception cref="ObjectDisposedException">The <see cref="Socket"/> instance has been closed.</exception>
        /// <exception cref="Exception">An error occured during underlying <see cref="Socket"/> instance connection.</exception>
        void Connect();

        /// <summary>
        /// Connects to the remote host.
        /// </summary>
        /// <param name="timeout">The amount of time to wait for <see cref="Socket"/> connection (in milliseconds).</param>
        /// <exception cref="ObjectDisposedException">The <see cref="Socket"/> instance has been closed.</exception>
        /// <exception cref="Exception">
        /// <para>An error occured during underlying <see cref="Socket"/> instance connection.</para>
        /// <para>-or-</para>
        /// <para>'Timeout' value has already been expired while joining the communication channel.</para>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para>'Timeout' value is too small to establish connection. Try increasing it.</para>
        /// <para>-or-</para>
        /// <para>'Timeout' argument is out of range.</para>
        /// </exception>
        void Connect(int timeout);

        /// <summary>
        /// Sends data to underlying <see cref="Socket"/> instance.
        /// </summary>
        /// <param name="data">The <see cref="Byte"/> array which contains data to send.</param>
        /// <exception cref="ObjectDisposedException">The <see cref="Socket"/> instance has been closed.</exception>
        /// <exception cref="ArgumentNullException">'Data' argument is null.</exception>
        /// <exception cref="InvalidOperationException">The client is not connected.</exception>
        /// <exception cref="Exception">
        /// <para>An error occured during data sending.</para>
        /// <para>-or-</para>
        /// <para>No response received during the predefined period of time.</para>
        /// </exception>
        void Send(byte[] data);

        /// <summary>
        /// Receives data from underlying <see cref="Socket"/> instance.
        /// </summary>
        /// <returns>The <see cref="Byte"/> array which contains the data received.</returns>
        /// <exception cref="ObjectDisposedException">The <see cref="Socket"/> instance has been closed.</exception>
        /// <exception cref="InvalidOperationException">The client is not connected.</exception>
        /// <exception cref="Exception">
        /// <para>An error occured during data receiving.</para>
        /// <para>-or-</para>
        /// <para>No response received during the predefined period of time.</para>
        /// </exception>
        byte[] Receive();

        /// <summary>
        /// Disassociates underlying <see cref="Socket"/> instance.
        /// </summary>
        /// <exception cref="ObjectDisposedException">The <see cref="Socket"/> instance has been closed.</exception>
        void Close();
    }
}
