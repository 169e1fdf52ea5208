/*
 * Listens on a UDP port on a background thread and passes each card swipe to
 * PrintRelease.ExternalCardReaderEvent. SmartCardListener owns the thread and a nested worker, and
 * EndListening stops the worker and then joins the thread. The worker's loop has one asynchronous
 * receive pending at a time and polls every 100 ms until the callback reports completion or the
 * worker is ended. A swipe that arrives within two seconds of the last forwarded one is ignored.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PrintReleaseWebService;
using SupportFunctions;

namespace PrintReleaseHostingService
{
	public class SmartCardListener
    {
		/// <summary>
		/// Builds the worker and its thread without starting it, so no socket is opened until
		/// StartListening runs.
		/// </summary>
		public SmartCardListener(string ipAddress,int port, short type )
        {
            this.ipAddress = ipAddress;
            this.type = type;
            threadClass = new ThreadClass(ipAddress, port, type);
			ThreadStart threadStart = new ThreadStart(threadClass.ThreadFunction);
			thread = new Thread(threadStart);
		}
        

        private Thread thread;
        private ThreadClass threadClass;
        private bool isRunning = false;
        private string ipAddress = null;
        private string macAddress = null;
        private short type = 0;

        public string IpAddress { get => ipAddress; set => ipAddress = value; }
        public string MacAddress { get => macAddress; set => macAddress = value; }
        public short Type { get => type; set => type = value; }

        /// <summary>
        /// If Thread.Start throws, the thread reference is dropped and isRunning is left unchanged.
        /// </summary>
        public void StartListening()
        {    
            try
            {
			    thread.Start();
                isRunning = true;
            }
            catch (Exception ex)
            {
                this.thread = null;
            }
		}

        public void EndListening()
        {     
            try
            {
                if (isRunning == true)
                {
                    // End only clears the worker's flag; the loop sees it within one 100 ms poll,
                    // and its finally block closes the socket, which lets Join return.
                    this.threadClass.End();
                    thread.Join();
                }
            }
            catch (Exception ex)
            {

            }

            isRunning = false;     
		}

        private class ThreadClass
        {
            UdpClient listener;
            private bool isActive = false;
            private int listenPort;

            DateTime lastCardSwipedTime = System.DateTime.Now;
            private string ipAddress = null;
            private int type;
            private bool messageReceived = false;

            public ThreadClass(string ipAddress,int listenPort, int type)
			{
				this.listenPort = listenPort;
                this.ipAddress = ipAddress;
                this.type = type;
			}

            public void End()
            {
                this.isActive = false;
            }

            /// <summary>
            /// Completes the pending receive and parses datagrams of the form
            /// "SN&lt;serial&gt;,&lt;mac&gt;". For example, "SN1234,AABB" gives serial "1234" and
            /// MAC "AABB". A message without a comma throws at str[1], and the outer catch swallows
            /// it.
            /// </summary>
            private void ReceiveCallback(IAsyncResult ar)
            {
                UdpClient u;
                IPEndPoint e;

                string text = "";
                string cardSerialNumber = "";
                string readerMacAddress = "";

                try
                {
                    u = ((UdpState)(ar.AsyncState)).client;
                    e = ((UdpState)(ar.AsyncState)).endPoint;
                    
                    if (this.isActive == true)
                    {
                        Byte[] receivedBytes = u.EndReceive(ar, ref e);
                        text = Encoding.ASCII.GetString(receivedBytes);

                        // The time is set at construction and refreshed only after a successful
                        // forward, so swipes in the first two seconds after construction are also
                        // dropped.
                        if (text.StartsWith("SN") && lastCardSwipedTime.AddSeconds(2)< System.DateTime.Now)
                        {
                            string[] str = text.Substring(2).Split(',');
                            cardSerialNumber = str[0];
                            readerMacAddress = str[1];

                            try
                            {
                                PrintRelease pr = new PrintRelease();
                                // The sender's IP address comes from the endpoint that EndReceive
                                // filled in.
                                pr.ExternalCardReaderEvent(e.Address.ToString(), readerMacAddress, cardSerialNumber);
                                lastCardSwipedTime = System.DateTime.Now;
                            }                          
                            catch
                            {

                            }
                        }
                    }
                }
                catch (Exception se)
                {

                }

                // This is set whatever the outcome, so the waiting loop always issues the next
                // receive.
                messageReceived = true;
            }

            public void ThreadFunction()
            {
                IPEndPoint listenerEndPoint = null;
                try
                {
                    // Binds to listenPort on all local interfaces.
                    listener = new UdpClient(listenPort);
                    listenerEndPoint = new IPEndPoint(IPAddress.Any, listenPort);

                    UdpState s = new UdpState();
                    s.endPoint = listenerEndPoint;
                    s.client = listener;

                    this.isActive = true;

                    while (true == this.isActive)
                    {
                        messageReceived = false;

                        // Only type 0 issues receives. Any other type just waits in the inner loop
                        // until End is called.
                        if (type == 0)
                        {
                            listener.BeginReceive(new AsyncCallback(ReceiveCallback), s);
                        }

                        while (this.isActive && !messageReceived)
                        {
                            Thread.Sleep(100);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A bind failure or other error ends the thread after it is logged.
                    Utils.ErrorLog("Card reader listener on port " + listenPort + " stopped : " + ex.Message);
                }
                finally
                {
                    if (listener != null)
                    {
                        // Closing in finally frees the port so a new listener can bind to it
                        // again.
                        listener.Close();
                        listener = null;
                    }
                }

                
            }
		}

        // State object for receiving data from remote host.
        private class UdpState
        {
            /// <summary>
            /// Carries the socket and endpoint into ReceiveCallback through AsyncState.
            /// </summary>
            public UdpClient client;
            public IPEndPoint endPoint;
        }

	}
}
