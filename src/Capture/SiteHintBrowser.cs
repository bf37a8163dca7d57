/*
 * Describes a browser that a site can be opened in, leaving launching, probing, killing and
 * closing to subclasses. Launch takes either a bare URL or a LaunchParams bag. IsRunning can
 * report the sandbox and recording-preparation flags of the running instance through
 * RunningParams. Equality, hashing and ToString all use Id alone, so two instances with the same
 * Id count as one in lists and dictionaries whatever their other properties.
 */
using System;

namespace Capture
{
	public abstract class SiteHintBrowser
	{
		#region Public Fields

		public string Id { get; set; }

		public string Name { get; set; }

		public bool IsInstalled { get; set; }

		public bool IsDefault { get; set; }

		public bool IsProtected { get; set; }

		#endregion

		#region Sub-Classing

		public class LaunchParams
		{
			public string Url { get; set; }
			public bool NoSandbox { get; set; }
			public bool FullScreen { get; set; }
			public bool Restart { get; set; }
			public bool Maximized { get; set; }
			public bool PrepareForVideoRecording { get; set; }

			/// <summary>
			/// Defaults are an empty URL with every switch off.
			/// </summary>
			public LaunchParams()
			{
				this.Url = String.Empty;
				this.NoSandbox = false;
				this.FullScreen = false;
				this.Restart = false;
				this.Maximized = false;
				this.PrepareForVideoRecording = false;
			}
		}

		public class RunningParams
		{
			public bool NoSandbox { get; set; }
			public bool IsPreparedForVideoRecording { get; set; }

			public RunningParams()
			{
				this.NoSandbox = false;
				this.IsPreparedForVideoRecording = false;
			}
		}

		#endregion

		#region Protected Constructors

		protected SiteHintBrowser()
		{
		}

		#endregion

		#region Operations Overridables

		public abstract bool Launch(string url);

		public abstract bool Launch(LaunchParams param);

		public abstract bool IsRunning();

		public abstract bool IsRunning(out RunningParams param);

		public abstract bool Kill();

		public abstract bool Close();

		#endregion

		public override string ToString()
		{
			return Id;
		}

		/// <summary>
		/// Any object that is not a SiteHintBrowser, including null, is unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
			SiteHintBrowser other = obj as SiteHintBrowser;
			if (other == null) return false;
			return Id.Equals(other.Id);
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}
}
