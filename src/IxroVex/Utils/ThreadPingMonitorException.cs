/*
 * Exception subclass that only passes its message on to the base Exception.
 */
using System;

using log4net;
using BelsaTra.Utils;

namespace IxroVex.Utils
{
	internal class ThreadPingMonitorException : Exception
	{
		public ThreadPingMonitorException(string msg) : base(msg)
		{ }
	}
}
