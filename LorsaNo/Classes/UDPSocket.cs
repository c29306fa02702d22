/*
 * Sends and receives ASCII text over UDP, both to single hosts and as broadcasts to each local
 * IPv4 subnet. Server, BroadcastServer or Client prepares the shared socket and then starts a
 * receive loop. For each datagram, the loop fills the shared Message object and raises
 * MessageReceived, so handlers read the sender and text from Message rather than from event
 * arguments. Sends to other destinations use a short-lived socket per call, closed once the send
 * completes. Local addresses are gathered once at construction and drive both GetConcatIps and
 * SendBroadCast.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text;

namespace LorsaNo.Classes
{
    public class UDPSocket
    {
        public class State
        {
            public byte[] buffer = new byte[bufSize];
        }

        public class ReturnMessage
        {
			public string FromIP { get; set; }
			public int FromPort { get; set; }
			public int Bytes { get; set; }
			public string Message { get; set; }
        }

        /// <summary>
        /// Size of the one receive buffer; each receive reads at most this many bytes into it.
        /// </summary>
        const int bufSize = 8 * 1024;
        State state = new State();
        /// <summary>
        /// Overwritten with the sender's address by each EndReceiveFrom; the Any:0 start value only
        /// gives the receive call an IPv4 endpoint to fill.
        /// </summary>
        EndPoint epFrom = new IPEndPoint(IPAddress.Any, 0);
        /// <summary>
        /// Holds the receive callback so that the callback can pass itself to the next
        /// BeginReceiveFrom and keep the loop going.
        /// </summary>
        AsyncCallback recv = null;

        public List<IPAddress> localAddresses = new List<IPAddress>();

        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

        /// <summary>
        /// One instance is overwritten for every datagram, so a handler that needs the values later
        /// must copy them.
        /// </summary>
        public ReturnMessage Message = new ReturnMessage();
        public EventHandler MessageReceived;


        public UDPSocket()
        {
            LoadIPAddresses();
            socket.EnableBroadcast = true;
        }

        public string GetConcatIps(string catChar)
        {
            string result = "";

            foreach (var item in localAddresses)
            {
                // Appends catChar after every address, the last included: two addresses with ";"
                // give "a;b;", and no addresses give an empty string.
                result += item.ToString() + catChar;
            }
            return result;
        }


        private void LoadIPAddresses()
        {
            // Resolving the empty host name lists this machine's addresses, which can include IPv6
            // ones that SendBroadCast skips.
            foreach (IPAddress curAdd in Dns.GetHostEntry("").AddressList)
            {
                localAddresses.Add(curAdd);
            }
        }

        public static IPAddress GetSubnetMask(IPAddress address)
        {
            // Returns the mask of the first IPv4 unicast entry, on any adapter, that equals
            // address; no match ends in the ArgumentException below.
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (address.Equals(unicastIPAddressInformation.Address))
                        {
                            return unicastIPAddressInformation.IPv4Mask;
                        }
                    }
                }
            }
            throw new ArgumentException(string.Format("Can't find subnetmask for IP address '{0}'", address));
        }

        public static IPAddress GetBroadcastAddress(IPAddress address)
        {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = GetSubnetMask(address).GetAddressBytes();
            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
            byte[] broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }
            return new IPAddress(broadcastAddress);
        }


        public void SendBroadCast(string message, int port)
        {
            foreach (var localAddress in localAddresses)
            {
                // Only IPv4 addresses have a subnet broadcast.
                if (localAddress.AddressFamily != AddressFamily.InterNetwork)
                    continue;

                // Throws if an IPv4 address has no mask, which stops the loop before the remaining
                // addresses are sent.
                var broadAdress = GetBroadcastAddress(localAddress);

                // A separate socket per address, so each can be connected to its own broadcast
                // address; the callback closes it after the send.
                Socket bsocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                bsocket.EnableBroadcast = true;
                bsocket.Connect(broadAdress, port);

                // ASCII encoding turns any non-ASCII character into '?'.
                byte[] buffer = Encoding.ASCII.GetBytes(message);
                bsocket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, (ar) =>
                {
                    bsocket.EndSend(ar);
                    bsocket.Close();
                }, state);
            }
        }

        public void Server(string address, int port)
        {
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, true);
            // Binds to one local address, so only datagrams sent to that address and port arrive.
            socket.Bind(new IPEndPoint(IPAddress.Parse(address), port));
            Receive();
        }

        public void BroadcastServer(int port)
        {
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
            // Binding to every interface lets broadcasts sent to this port from any local subnet
            // arrive.
            IPEndPoint ip = new IPEndPoint(IPAddress.Any, port);
            socket.Bind(ip);
            Receive();
        }

        public void Client(string address, int port)
        {
            // Connecting sets the default peer that Send(text) uses and limits received datagrams
            // to that peer.
            socket.Connect(IPAddress.Parse(address), port);
            Receive();
        }

        public void Send(string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            // Uses the shared socket without a destination, so it needs the peer set earlier by
            // Client.
            socket.BeginSend(data, 0, data.Length, SocketFlags.None, (ar) =>
            {
                socket.EndSend(ar);
            }, state);
        }

        public void Send(string text, string destinationIp, int port)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);

            // A separate socket per call leaves the shared socket's binding and peer untouched; it
            // is closed in the callback once the send ends.
            Socket dSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            dSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, true);
            dSocket.Connect(IPAddress.Parse(destinationIp), port);
            dSocket.BeginSend(data, 0, data.Length, SocketFlags.None, (ar) =>
            {
                dSocket.EndSend(ar);
                dSocket.Close();
            }, state);
        }

        private void Receive()
        {
            // The lambda is stored in recv as it is passed, so it can re-arm itself with the same
            // delegate; state carries the buffer into each callback.
            socket.BeginReceiveFrom(state.buffer, 0, bufSize, SocketFlags.None, ref epFrom, recv = (ar) =>
            {
                State so = (State)ar.AsyncState;
                int bytes;
                try
                {
                    bytes = socket.EndReceiveFrom(ar, ref epFrom);
                }
                catch (SocketException)
                {
                    // Nothing listens at the connected address and port; stop receiving.
                    return;
                }

                IPEndPoint iep = epFrom as IPEndPoint;

				Message.FromIP = iep.Address.ToString();
				Message.FromPort = iep.Port;
				Message.Bytes = bytes;
				// Decodes only the bytes just received, so leftovers from a longer earlier
				// datagram in the reused buffer are ignored.
				Message.Message = Encoding.ASCII.GetString(so.buffer, 0, bytes);

                // Copying the delegate first means an unsubscribe between the null check and the
                // call cannot leave a null to invoke.
                var handler = MessageReceived;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }

                // Re-arms only after the handler, so a following datagram cannot overwrite
                // so.buffer, epFrom or Message while they are still in use.
                socket.BeginReceiveFrom(so.buffer, 0, bufSize, SocketFlags.None, ref epFrom, recv, so);
            }, state);
        }

    }
}
