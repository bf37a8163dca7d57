/*
 * Finds a usable local port for serving files over HTTP, then runs an HttpListener on it that
 * answers requests by streaming a file chosen by query parameters. GetLocalHTTPServer must run
 * first: it probes the candidate ports, fills mPort and mAddress, and caches the reachable URL;
 * Start relies on those fields and returns false without them. Start opens a fresh listener and a
 * worker thread whose loop keeps posting asynchronous accepts until Stop sets mStop and shuts the
 * listener down. Each accepted request is served in the static ServerRequestCallback, which asks
 * the share wrapper for a confirmation and a file path before sending the file or an empty body.
 */
using System;
using System.Net;
using System.Threading;
using System.Collections.Specialized;
using System.IO;
using BelsaTra.Utils;
using ManagedInterfaces;
using System.Collections.Generic;

namespace IxroVex
{
    // pass an arbitrary TormeraShareWrapper instance to the LocalRequestInfo to be available in the request handling callback
    public class LocalRequestInfo
    {
        public ITormeraShareWrapper tormeraShareWrapper { get; set; }
        public HttpListener httpListener { get; set; }
    }

    public class AnywhereHTTPServer
    {
        #region Member variables

        /// <summary>
        /// Set by probing and replaced by Start; Stop and the worker loop use whichever instance is
        /// current.
        /// </summary>
        HttpListener mListener;
        List<string> mPorts;
		string mAddress;
		string mURL;
		/// <summary>
		/// The worker loop checks this between accepts; Stop sets it and Start clears it.
		/// </summary>
		bool mStop;
		Thread mThread;
        string mPort;
        ITormeraShareWrapper mTormeraShareWrapper;     

        #endregion

        #region Construction and setting

        public AnywhereHTTPServer(List<string> ports, ITormeraShareWrapper TormeraShareWrapper)
        {
            mPorts = ports;
			// "0" has length 1, so it fails the Length > 1 checks in GetUrl and Start until a
			// probe succeeds.
			mPort = "0";
			mURL = "";
            mTormeraShareWrapper = TormeraShareWrapper;
            mListener = null;
            mStop = false;

        }

        public string GetLocalHTTPServer()
        {
			// Probing happens only while no URL is cached. Once a URL is built, later calls return
			// it directly; if every port fails, mURL stays empty and the next call probes again.
			if (mURL.Length == 0)
			{
				foreach (string port in mPorts)
				{
					try
					{
                        mAddress = "http://+:" + port + "/";
						mListener = new HttpListener();
						mListener.Prefixes.Add(mAddress);
						// Starting and then at once stopping checks that the prefix can be bound
						// without keeping the port open. A failure throws, is logged, and the next
						// port is tried.
						mListener.Start();
						mListener.Stop();
						mPort = port;
						break;
					}
					catch (Exception e)
					{
							Logger.Instance().WriteLog(LogLevels.LOG_DETAILS, String.Format("AnywhereHTTPServer failed to start for {0} exception: {1}", mAddress, e.Message));
					}
				}
				mURL = GetUrl();
			}
            Logger.Instance().WriteLog(LogLevels.LOG_MESSAGES, String.Format("GetLocalHTTPServer() returns {0}", mURL));
			return mURL;
        }

        public string GetUrl()
        {
			if (mPort.Length > 1)
			{
				try
				{
					string Ip = "";
					System.Net.IPHostEntry myEntry;
					myEntry = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
					foreach (System.Net.IPAddress myIP in myEntry.AddressList)
					{
						// Takes the first IPv4 address the host resolves to, so the wildcard host
						// of the listener prefix is replaced by a concrete address in the returned
						// URL.
						if (myIP.AddressFamily.ToString() == "InterNetwork")
						{
							Ip = myIP.ToString();
							break;
						}
					}
                    return "http://" + Ip + ":" + mPort + "/";
				}
				catch (Exception e)
				{
						Logger.Instance().WriteLog(LogLevels.LOG_DETAILS, String.Format("AnywhereHTTPServer failed to start for {0} exception: {1}", mAddress,e.Message));
                }
            }

            return "";
        }

        #endregion

        #region Server operations

        /*
         * Start should be called in an installation step during setup, if this does not happen at "run" time,
         * the service must be started with administative rights (UAC botches Chromecast streaming, if not elevated)  
         * To add an URL reservation with administative privileges for all users: netsh http add urlacl url=http://+:44336/ user=Everyone
         */

        public bool Start()
        {
            mStop = false;

			if (mPort.Length > 1)
			{
				try
				{
					// A new listener is needed because the probing one was stopped; after a
					// successful probe, mAddress still holds the prefix of the port that passed.
					mListener = new HttpListener();
					mListener.Prefixes.Add(mAddress);
					mListener.Start();
					// call GetContext() in a separate thread, don't postpone request handling in the UI thread
					mThread = new Thread(new ThreadStart(ThreadRun));
					mThread.Start();
                    return true;
				}
				catch (HttpListenerException)
				{
						Logger.Instance().WriteLog(LogLevels.LOG_DETAILS, String.Format("AnywhereHTTPServer failed to start for {0}", mAddress));
                    return false;
				}
			}
			else return false;
        }

        public void Stop()
        {
			mStop = true;
			if (mListener != null)
			{
				try
				{
					mListener.Stop();
					mListener.Close();
					mListener.Abort();
				}
                catch (ObjectDisposedException)
				{
						Logger.Instance().WriteLog(LogLevels.LOG_DETAILS, String.Format("AnywhereHTTPServer Stop throws ObjectDisposedException for {0}", mAddress));
				}
            }
        }

        private void ThreadRun()
        {
            // One LocalRequestInfo is shared by every accept on this thread. It captures the
            // listener that is current at thread start, which the static callback needs for
            // EndGetContext.
            LocalRequestInfo info = new LocalRequestInfo();
            info.tormeraShareWrapper = mTormeraShareWrapper;
            info.httpListener = mListener;
            
            while (!mStop)
            {
                try
                {
                    IAsyncResult iar = mListener.BeginGetContext(new AsyncCallback(ServerRequestCallback), info);
                    // Blocks until a request arrives or the listener is stopped, so each pass
                    // posts one accept; the callback handles that request while the loop posts the
                    // next.
                    iar.AsyncWaitHandle.WaitOne();
                }
                catch (HttpListenerException e)
                {
                    Logger.Instance().WriteLog(LogLevels.LOG_DETAILS, e.Message);
                    // The short sleep keeps a listener that fails repeatedly, for example after
                    // Stop closed it, from spinning the loop at full speed.
                    Thread.Sleep(100);
                }
                catch (Exception e)
                {
                    Logger.Instance().WriteLog(LogLevels.LOG_ERROR, e.Message);
                    Thread.Sleep(100);
                }
            }
        }

        #endregion

        #region Server request management


        public static void ServerRequestCallback(IAsyncResult result)
        {
            LocalRequestInfo info = (LocalRequestInfo)result.AsyncState;

            HttpListenerContext ctx = null;
            // EndGetContext() fails if we signal ending of the listener service - ignore this event
            try
            {
                ctx = info.httpListener.EndGetContext(result);
            }
            catch (Exception e)
            {
                Logger.Instance().WriteLog(LogLevels.LOG_DETAILS, "ServerRequestCallback: " + e.Message);
                return;
            }
            
            HttpListenerRequest request = ctx.Request;
			if (request == null)
				return;

            NameValueCollection nv = request.QueryString;
            string fileid = nv.Get("fileid");
            string shareid = nv.Get("shareid");
            string connectionid = nv.Get("connectionid");

			// fileid and shareid are required. connectionid is optional here and is passed to the
			// wrapper as it is, including null.
			if (fileid == null || shareid == null)
				return;

            // The wrapper decides whether this connection may transfer. A refusal still answers
            // the client with an empty body, so the request is completed.
            if (!info.tormeraShareWrapper.WaitForTransferConfirmation(connectionid))
            {
                Logger.Instance().WriteLog(LogLevels.LOG_MESSAGES, String.Format("WaitForTransferConfirmation returned false for: shareid {0} fileid {1} transferid {2}", shareid, fileid, connectionid));
                SendEmptyResponse(ctx);
                return;
            }

            FileStream fs = GetFileStream(info.tormeraShareWrapper, fileid);
            if (fs == null)
            {
                SendEmptyResponse(ctx);
                return;
            }
            // The share is flagged as transferring for the duration of the send. The flag is
            // cleared afterwards whether or not the send succeeded.
            info.tormeraShareWrapper.RegisterFileTransfer(shareid, true);
            if (SendFileAsResponse(ctx, fs))
            { 
                // The confirmation is removed only after a complete send, so a failed transfer
                // leaves it in place in the wrapper.
                info.tormeraShareWrapper.RemoveTransferConfirmation(connectionid);
                Logger.Instance().WriteLog(LogLevels.LOG_MESSAGES, String.Format("SendFileAsResponse succeeded for: shareid {0} fileid {1} transferid {2}", shareid, fileid, connectionid));
            }
            info.tormeraShareWrapper.RegisterFileTransfer(shareid, false);
            fs.Close();
        }
        

        private static FileStream GetFileStream(ITormeraShareWrapper tormeraShareWrapper, string fileid)
        {
            FileStream fs = null;
            try
            {
                // A non-numeric fileid makes Int32.Parse throw. Like a missing path or an
                // unreadable file, this is logged and null is returned, which the caller answers
                // with an empty response.
                string path = tormeraShareWrapper.GetFilePath(Int32.Parse(fileid));
                fs = File.OpenRead(path);
                Logger.Instance().WriteLog(LogLevels.LOG_MESSAGES, String.Format("GetFileStream begin for file id {0} file name {1}", fileid, path));
            }
            catch (Exception e)
            {
                Logger.Instance().WriteLog(LogLevels.LOG_ERROR, e.Message);
            }
            return fs;

        }

        private static bool SendFileAsResponse(HttpListenerContext context, FileStream fs)
        {
            bool rv = true;

            Stream output = null;
            try
            {
                HttpListenerResponse response = context.Response;
                // The content length is set before the output stream is taken, so the client
                // receives the full size up front.
                response.ContentLength64 = fs.Length;
                output = response.OutputStream;
                byte[] bytes = new byte[32768];
                while (true)
                {
                    // Copies in 32 KB chunks. A 100,000-byte file takes three full reads of 32,768
                    // bytes (98,304 in total), one read of 1,696, and a final read of 0 that ends
                    // the loop.
                    int bytesRead = fs.Read(bytes, 0, bytes.Length);
                    if (bytesRead <= 0)
                        break;
                    output.Write(bytes, 0, bytesRead);
                }
                // Closing the output stream completes the response.
                output.Close();
            }
            catch (HttpListenerException e)
            {
                rv = false;
                Logger.Instance().WriteLog(LogLevels.LOG_DETAILS, e.Message);
            }
            catch (Exception e)
            {
                rv = false;
                Logger.Instance().WriteLog(LogLevels.LOG_ERROR, e.Message);
            }
            // Any exception while sending yields false, which makes the caller skip removing the
            // confirmation.
            return rv;
        }

        private static void SendEmptyResponse(HttpListenerContext context)
        {
            try
            {
                HttpListenerResponse response = context.Response;
                // A zero content length with the output stream closed right away sends a response
                // with no body.
                response.ContentLength64 = 0;
                Stream output = response.OutputStream;
                output.Close();
            }
            catch (HttpListenerException e)
            {
                Logger.Instance().WriteLog(LogLevels.LOG_DETAILS, e.Message);
            }
            catch (Exception e)
            {
                Logger.Instance().WriteLog(LogLevels.LOG_ERROR, e.Message);
            }
        }


        #endregion
    }
}
