/*
 * Answers timing requests on a UDP port and, while idle, sends sync packets from local port 6234.
 * A request of 32 bytes or more gets a 32-byte reply with type 0xD3 and the current NTP-format
 * time. After each one-second receive timeout, once SetServerPort has set the control endpoint, a
 * 20-byte 0xD4 packet carries RTPStream timestamps. GetCurrentTime is also the clock RTPStream
 * paces against.
 */
using BelsaTra.Utils;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows;

public class RTPTiming
{
	private bool mStop;
	UdpClient mServerSocket = null;
	protected static long msb0baseTime = 2085978496000L;
	/// <summary>
	/// msb1baseTime is the 1900 NTP epoch in milliseconds relative to 1970; msb0baseTime is 2^32
	/// seconds later (4294967296000 − 2208988800000).
	/// </summary>
	protected static long msb1baseTime = -2208988800000L;

	Thread mThread = null;

	static int mUptimeStart;

	IPEndPoint mGgroupEP = null;
	IPEndPoint mRemoteEndPoint = null;
	IPEndPoint mGgroupEPControl = null;
	UdpClient mSocketControl;
	RTPStream mRTPStream = null;


	public RTPTiming(String sendToHost, int port, RTPStream rtpStream  )
	{


		try
		{
			mGgroupEP = new IPEndPoint(IPAddress.Any, port);
			// If binding fails, mServerSocket stays null, the first BeginReceive throws, and
			// DoWork exits through its catch.
			mServerSocket = new UdpClient(mGgroupEP);
		}
		catch (SocketException)
		{

		}

		mSocketControl = new UdpClient(6234);


		mThread = new Thread(this.DoWork);
		mUptimeStart = 0;
		mRTPStream= rtpStream;
	}



	public void DoWork()
	{

		mStop = false;
		Byte[] receiveBytes = null;
		IAsyncResult res = null;
		while (!mStop)
		{
			System.Console.WriteLine("RTPTiming waiting");
			try
			{
				// One pending receive is kept across timeouts instead of being started again each
				// pass.
				if (res == null)
					res = mServerSocket.BeginReceive(null, null);

				bool success = res.AsyncWaitHandle.WaitOne(1000);
				if (!success) { // Timeout
					
					if( mGgroupEPControl!= null)
						  syncRequests();
					
					
					continue;
					
				}

				receiveBytes = mServerSocket.EndReceive(res, ref mGgroupEP);
				res = null;
					System.Console.WriteLine("RTPTiming received");
				
			}
			catch (Exception )
			{

				// Any receive error ends the thread, including a socket closed by stopThread.
				break;
			}


			if (receiveBytes == null || receiveBytes.Length < 32)
			{
				continue;
			}

			Byte[] sendBuf = new byte[32];
			sendBuf[0] = 0x80;
			sendBuf[1] = 0xD3;
			sendBuf[2] = 0x00;
			sendBuf[3] = 0x07;
			sendBuf[4] = 0x00;
			sendBuf[5] = 0x00;
			sendBuf[6] = 0x00;
			sendBuf[7] = 0x00;
			// The reply's bytes 8–15 echo the request's bytes 24–31.
			for (int i = 8; i < 16; i++)
			{
				sendBuf[i] = receiveBytes[i + 16];
			}

			ulong ntp = toNtpTime(RTPTiming.GetCurrentTime());

			sendBuf[16] = (byte)((ntp & 0xFF00000000000000UL) >> 56);
			sendBuf[17] = (byte)((ntp & 0x00FF000000000000UL) >> 48);
			sendBuf[18] = (byte)((ntp & 0x0000FF0000000000UL) >> 40);
			sendBuf[19] = (byte)((ntp & 0x000000FF00000000UL) >> 32);
			sendBuf[20] = (byte)((ntp & 0x00000000FF000000UL) >> 24);
			sendBuf[21] = (byte)((ntp & 0x0000000000FF0000UL) >> 16);
			sendBuf[22] = (byte)((ntp & 0x000000000000FF00UL) >> 8);
			sendBuf[23] = (byte)(ntp & 0x00000000000000FFUL);
			// Bytes 24–31 repeat the same time as bytes 16–23.
			for (int i = 24; i < 32; i++)
			{
				sendBuf[i] = sendBuf[i - 8];
			}


			mServerSocket.Send(sendBuf, 32, mGgroupEP);
			System.Console.WriteLine("RTPTiming sent");
		}
		if( mServerSocket != null )
		mServerSocket.Close();
	}

	/// <summary>
	/// When t is below msb0baseTime, it is counted from the 1900 base and the seconds' top bit is
	/// set. For example, t = 0 gives seconds 2208988800 (0x83AA7E80) and fraction 0. The fraction
	/// scales milliseconds to 1/2^32 s, so 500 ms becomes 0x80000000.
	/// </summary>
	public static  ulong toNtpTime(long t) {
		bool useBase1 = (t < msb0baseTime);
		long baseTime;
		if (useBase1) {
			baseTime = t - msb1baseTime;
		} else {
			baseTime = t - msb0baseTime;
		}

		long seconds = baseTime / 1000;
		long fraction = ((baseTime % 1000) * 0x100000000L) / 1000;

		if (useBase1) {
			seconds |= 0x80000000L;
		}

		return (ulong)((seconds << 32) | fraction);
	}



	private void syncRequests()
	{


		// 300 packets of 352 samples, which is 105600 samples behind the current timestamp.
		long ptimestamp = mRTPStream.getTimestamp() - RTPStream.SAMPLES_PER_CHUNK * 300;

		Byte[] sendBuf = new byte[20];
		sendBuf[0] = 0x80;
		sendBuf[1] = 0xD4;
		sendBuf[2] = 0x00;
		sendBuf[3] = 0x07;

		// Only the low 32 bits are written, big-endian.
		sendBuf[4] = (byte)((ptimestamp & 0xFF000000) >> 24);
		sendBuf[5] = (byte)((ptimestamp & 0x00FF0000) >> 16);
		sendBuf[6] = (byte)((ptimestamp & 0x0000FF00) >> 8);
		sendBuf[7] = (byte)(ptimestamp & 0x000000FF);

		ulong ntp = toNtpTime(RTPTiming.GetCurrentTime());


		sendBuf[8] = (byte)((ntp & 0xFF00000000000000UL) >> 56);
		sendBuf[9] = (byte)((ntp & 0x00FF000000000000UL) >> 48);
		sendBuf[10] = (byte)((ntp & 0x0000FF0000000000UL) >> 40);
		sendBuf[11] = (byte)((ntp & 0x000000FF00000000UL) >> 32);
		sendBuf[12] = (byte)((ntp & 0x00000000FF000000UL) >> 24);
		sendBuf[13] = (byte)((ntp & 0x0000000000FF0000UL) >> 16);
		sendBuf[14] = (byte)((ntp & 0x000000000000FF00UL) >> 8);
		sendBuf[15] = (byte)(ntp & 0x00000000000000FFUL);



		long ctimestamp = mRTPStream.getTimestamp();
		sendBuf[16] = (byte)((ctimestamp & 0xFF000000L) >> 24);
		sendBuf[17] = (byte)((ctimestamp & 0x00FF0000L) >> 16);
		sendBuf[18] = (byte)((ctimestamp & 0x0000FF00L) >> 8);
		sendBuf[19] = (byte)(ctimestamp & 0x000000FFL);

		mSocketControl.Send(sendBuf, sendBuf.Length, mGgroupEPControl);

		System.Console.WriteLine("RTPControl sent.");

	}






	public void stopThread()
	{
		// Closing the sockets ends the pending receive, so DoWork leaves its loop.
		if (mServerSocket != null)
			mServerSocket.Close();
		this.mSocketControl.Close();
		mStop = true;
	}

	public static int GetCurrentTime()
	{
		// Milliseconds from TickCount with the sign bit masked off. mUptimeStart is always 0 here.
		return (System.Environment.TickCount & Int32.MaxValue) - mUptimeStart;
	}



	public void Start()
	{
		mThread.Start();
	}

	internal void SetServerPort(string sendToHost, int p)
	{
		// Until this is called, timeouts send no sync packets.
		mGgroupEPControl = new IPEndPoint(IPAddress.Parse(sendToHost), p);
	}
}
