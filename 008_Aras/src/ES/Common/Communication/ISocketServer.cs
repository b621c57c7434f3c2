using System.Net.Sockets;

namespace Aras.ES.Common.Communication
{
   /// <summary>
   /// Provides TCP/IP server service.
   /// </summary>
   /// <remarks>
   /// Use this interface to wait for incoming connections and create a bidirectional communication channel to the remote host.
   /// </remarks>
   public interface ISocketServer
   {
      /// <summary>
      /// Gets underlying <see cref="Socket"/> instance.
      /// </summary>
      Socket Socket { get; }

      /// <summary>
      /// Gets a value indicating whether underlying <see cref="Socket"/> is listening for connections.
      /// </summary>
      bool IsListening { get; }

      /// <summary>
      /// Gets a value indicating whether there are pending connection requests.
      /// </summary>
      bool Pending { get; }

      /// <summary>
      /// Starts listening for incoming connections.
      /// </summary>
      void StartListening();

      /// <summary>
      /// Stops listening for incoming connections.
      /// </summary>
      void StopListening();

      /// <summary>
      /// Blocks execution until a remote host tries to connect to underlying <see cref="Socket"/> instance.
      /// </summary>
      /// <returns>The <see cref="SocketClient"/> instance for accepted connection.</returns>
      SocketClient WaitForClient();
   }
}
