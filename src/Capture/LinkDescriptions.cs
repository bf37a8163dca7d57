using System;
using System.Collections.Generic;
using IxroVex;
using System.Reactive.Concurrency;
using BelsaTra.Utils;
using System.Collections.Concurrent;

namespace Capture
{
	// A helper class containing information about a video link
	public class LinkDescription
	{
		public string Url { get; set; }
		// the title: this is the title of the content as given by the link provider
		public string Title { get; set; }
		public string ThumbnailUrl { get; set; }
		public List<AlternativeQualityFormat> AlternativeQualityFormats { get; set; }
	}

	/// <summary>
	/// A link waiting in the download queue, together with the time it was queued.
	/// </summary>
	public class QueueDownloadItem
	{
		public DateTime CreationTime { get; set; }
		public LinkDescription LinkDescription { get; set; }
	}
}
