/*
 * Sends queued PCM buffers as RTP packets over UDP on a background thread. addBuffer and
 * clearBufferQueue touch the queue under a lock. DoWork dequeues the buffers, cuts them into
 * 1408-byte chunks (352 frames of two 16-bit channels), wraps each with EncodeALAC and sendSample,
 * and sleeps so sending keeps pace with 44.1 samples per millisecond of RTPTiming.GetCurrentTime.
 * SetServerPort sets the destination endpoint, and Start launches the thread.
 */
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Threading;

public class RTPStream
{

	/// <summary>
	/// When the queue holds this many buffers, addBuffer drops the oldest 20. DoWork waits for at
	/// least 20 buffers before sending.
	/// </summary>
	public static int BUFFER_LENGTH = 60;
	private string mHost;
	private int mPort;
	private Boolean mBegin;
	private int mSeqNumber;
	private int mTimestamp;
	/// <summary>
	/// Nonnegative 15-bit value, so the top two SSRC bytes in sendSample are always zero.
	/// </summary>
	private short mSsrc;
	private UdpClient mSocket;
	private Boolean mStop;
	public static int SAMPLES_PER_CHUNK = 352;
	Thread mThread;
	IPEndPoint mGgroupEP = null;
	private int mRawPos;
	private long mPauseTime;
	private long mStartTime = 0;



	Queue<byte[]> wavInputQueue = null;

	public RTPStream(string host){
		wavInputQueue = new Queue<byte[]>(BUFFER_LENGTH);
		mHost = host;
		mGgroupEP = null;
		mBegin = true;
		mSeqNumber = 0;
		mTimestamp = 0;
		Random random = new Random();
		mSsrc = (short)random.Next(0, 32768);
		mSocket = new UdpClient();
	
		mThread = new Thread(this.DoWork);
		mRawPos = 0;
		mPauseTime = 0;
	}


	/// <summary>
	/// Writes 23 header bits and a 32-bit frame count, then each little-endian 16-bit sample high
	/// byte first. That is 11319 bits in total, which fits the 1415-byte buffer.
	/// </summary>
	static byte[] EncodeALAC(byte[] buffer, int pos){
		BitBuffer bitBuffer = new BitBuffer(RTPStream.SAMPLES_PER_CHUNK * 2 * 2 + 3 + 4);

		bitBuffer.WriteBits(1, 3);
		bitBuffer.WriteBits(0, 4);
		bitBuffer.WriteBits(0, 12);
		bitBuffer.WriteBits(1, 1);
		bitBuffer.WriteBits(0, 2);
		bitBuffer.WriteBits(1, 1);

		// With 352 frames the count bytes are 00 00 01 60.
		if (RTPStream.SAMPLES_PER_CHUNK != 4096)
		{

			bitBuffer.WriteBits((byte)(((uint)RTPStream.SAMPLES_PER_CHUNK & 0xFF000000) >> 24), 8);
			bitBuffer.WriteBits((byte)((RTPStream.SAMPLES_PER_CHUNK & 0xFF0000) >> 16), 8);
			bitBuffer.WriteBits((byte)((RTPStream.SAMPLES_PER_CHUNK & 0xFF00) >> 8), 8);
			bitBuffer.WriteBits((byte)(RTPStream.SAMPLES_PER_CHUNK & 0xFF), 8);
		}

		for (int i = 0; i < RTPStream.SAMPLES_PER_CHUNK * 2 * 2; i += 2)
		{
			bitBuffer.WriteBits(buffer[i + 1+pos], 8);
			bitBuffer.WriteBits(buffer[i+pos], 8);
		}
		return bitBuffer.Buffer;
	}



	/// <summary>
	/// The header is 0x80 for RTP version 2, then payload type 0x60, with the marker bit added only
	/// on the first packet (0xE0). The timestamp is written before it is advanced by 352, so the
	/// first packet carries 0.
	/// </summary>
	private void sendSample(byte[] alac)
	{
		byte[] rtpHeader = new byte[12];
		rtpHeader[0] = (byte)0x80;
		rtpHeader[1] = 0x60;
		if (mBegin)
		{
			rtpHeader[1] += 0x80;
		}
		rtpHeader[2] = (byte)((mSeqNumber & 0xFF00) >> 8);
		rtpHeader[3] = (byte)(mSeqNumber & 0xFF);

		rtpHeader[4] = (byte)(((uint)mTimestamp & 0xFF000000) >> 24);
		rtpHeader[5] = (byte)((mTimestamp & 0xFF0000) >> 16);
		rtpHeader[6] = (byte)((mTimestamp & 0xFF00) >> 8);
		rtpHeader[7] = (byte)(mTimestamp & 0xFF);
		rtpHeader[8] = (byte)(((uint)mSsrc & 0xFF000000) >> 24);
		rtpHeader[9] = (byte)((mSsrc & 0xFF0000) >> 16);
		rtpHeader[10] = (byte)((mSsrc & 0xFF00) >> 8);
		rtpHeader[11] = (byte)(mSsrc & 0xFF);

		mTimestamp += RTPStream.SAMPLES_PER_CHUNK;

		byte[] data = new byte[rtpHeader.Length + alac.Length];
		Buffer.BlockCopy(rtpHeader, 0, data, 0, rtpHeader.Length);
		Buffer.BlockCopy(alac, 0, data, rtpHeader.Length, alac.Length);

		mSeqNumber++;
		mBegin = false;

		mSocket.Send(data, data.Length, mGgroupEP);
	}

	/// <summary>
	/// Always returns true; after a drop the queue holds 41 buffers.
	/// </summary>
	public Boolean addBuffer(byte[] buffer)
	{

		lock (wavInputQueue)
		{
			if (wavInputQueue.Count >= BUFFER_LENGTH)
			{
				for (int i = 0; i < BUFFER_LENGTH / 3; ++i)
					wavInputQueue.Dequeue();
				Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.DEBUG, "Airplay buffer is FULL !!! maybe we need a bigger one ??? Cleared, now it is: " + wavInputQueue.Count);

			}
			Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.TRACE, "Airplay: " + wavInputQueue.Count);
			wavInputQueue.Enqueue(buffer);
		}
		return true;
	}

	private byte[] extractBuffer()
	{
		lock (wavInputQueue)
		{

			if (wavInputQueue.Count > 0)
			{
				return wavInputQueue.Dequeue();
			}


		}


		return null;
	}


	public void clearBufferQueue()
	{
		lock (wavInputQueue)
		{
			wavInputQueue.Clear();
		}


	}
	/// <summary>
	/// The byte count in raw carried from the previous round sits at its front, and mRawPos marks
	/// where new bytes are appended.
	/// </summary>
	public void DoWork()
	{
		int samples = 0;

		mStop = false;
		mRawPos = 0;
		byte[] raw = new byte[1024 * 10];

		while (!mStop && wavInputQueue.Count < BUFFER_LENGTH / 3)
		{
			Thread.Sleep(100);
		}
		mStartTime = RTPTiming.GetCurrentTime();
		mPauseTime = 0;
		while (!mStop)
		{
			byte[] bytes = extractBuffer();

			// While the queue is short, the idle time is added to mPauseTime. mStartTime is then
			// set so that the elapsed time equals the audio already sent (samples / 44.1 ms),
			// which makes pacing resume without a burst.
			if (bytes == null)
			{
				// jeżeli nie ma podkładu - śpij 
				while (!mStop && wavInputQueue.Count < BUFFER_LENGTH / 3)
				{
					Thread.Sleep(100);
					mPauseTime += 100;
				}

				mStartTime = RTPTiming.GetCurrentTime() - (int)(samples / 44.1);
				continue;
			}
			else
			{
				mPauseTime = 0;
			}
			int maxpos = mRawPos + bytes.Length;

			// raw grows to fit and never shrinks.
			if (maxpos > raw.Length)
			{
				// jeżeli bufor po dodaniu przekracza  rozmiar 
				Array.Resize(ref raw, maxpos);
			}
			Buffer.BlockCopy(bytes, 0, raw, mRawPos, bytes.Length);

			mRawPos = 0;



			// Strict comparison: with maxpos 4096, chunks start at 0 and 1408, and the 1280 bytes
			// from 2816 carry over.
			while (mRawPos < maxpos - RTPStream.SAMPLES_PER_CHUNK * 2 * 2 && !mStop)
			{
				byte[] alac = RTPStream.EncodeALAC(raw, mRawPos);
				sendSample(alac);
				mRawPos += RTPStream.SAMPLES_PER_CHUNK * 2 * 2;
				samples += RTPStream.SAMPLES_PER_CHUNK;

				long timestamp = RTPTiming.GetCurrentTime() - mStartTime;
				// Milliseconds of audio sent minus milliseconds elapsed; the thread sleeps only
				// when it is ahead.
				var wait = (int)(samples / 44.1) - (int)timestamp;
				if (wait > 0)
				{
					Thread.Sleep(wait);
				}
				Logger.Instance().WriteLog(LogLevels.VERBOSE, "airplay: wait: " + wait + " rawPos: " + mRawPos + " raw.l: " + bytes.Length + " maxPos. " + maxpos + " buffers: " + wavInputQueue.Count);
			}
			// Moves the unsent tail to the front of raw; its length becomes the next append
			// position.
			Buffer.BlockCopy(raw, mRawPos, raw, 0, maxpos - mRawPos);
			mRawPos = maxpos - mRawPos;
		}
		mSocket.Close();
	}
	public void stopThread()
	{
		mStop = true;
	}
	public int getCurrentPosition()
	{
		// Converts the sample timestamp to milliseconds at 44.1 samples per ms.
		return (int)(mTimestamp / 44.1);
	}
	public int getDuration()
	{
		return 0;
	}



	public void Start()
	{
		mThread.Start();
	}

	internal int getTimestamp()
	{
		return mTimestamp;
	}

	public long getPauseTime()
	{
		return mPauseTime;
	}

	internal void SetServerPort(int p)
	{
		mPort = p;
		// Sets the destination that sendSample sends to.
		mGgroupEP = new IPEndPoint(IPAddress.Parse(mHost), mPort);
	}
}
