/*
 * Runs a stored action once the user is active again. The constructor subscribes to
 * UserActivityDetector, and each activity event stamps the time under a lock. NotifyAfterActivity
 * starts a one-second DispatcherTimer, and each tick runs the action when that stamp is within a
 * second of now.
 */
using System;
using IxroVex.Utils;
using BelsaTra.Utils;
using System.Windows.Threading;
using System.Windows;
namespace Dialog_API {
public class DialogDelayHandling {
	public bool isInited = false;

	private DateTime dtLastUserActionUTC = DateTime.UtcNow;
	private readonly Object lockTime = new Object();
	private DateTime dtTimeAPIInited = DateTime.UtcNow;
	private Action actionToTake = null;
	private DispatcherTimer timer = null;
	private bool autoStopTimer = true;

	static private DialogDelayHandling staticInstance = null;

	internal DialogDelayHandling ( ) {
		staticInstance = this;

		UserActivityDetector.Instance.OnUserActivity += UserActionDetected;
		isInited = true;
	}

	~DialogDelayHandling ( ) {
		UserActivityDetector.Instance.OnUserActivity -= UserActionDetected;

		KillTimer ( );

		staticInstance = null;
	}

	private void UserActionDetected ( ) {
		lock ( lockTime ) {
			dtLastUserActionUTC = DateTime.UtcNow;
		}
	}

	public void NotifyAfterActivity ( Action actionToTake, bool autoStop = true ) {
		if ( actionToTake != null ) {
			KillTimer ( );

			this.actionToTake		= actionToTake;
			this.autoStopTimer	= autoStop;

			lock ( lockTime ) {
				// Rewinds the stamp to the construction time so that activity seen before this
				// call is ignored. Unless construction was less than a second ago, the first tick
				// waits for fresh activity.
				dtLastUserActionUTC	= dtTimeAPIInited;
			}

			//	we need to check frequently for user activity, not use clean timer
			timer		= new DispatcherTimer ( );
			timer.Tick		+= timer_Tick;
			timer.Interval	= new TimeSpan (0, 0, 1);
			timer.Start ( );
		}
	}

	public void StopNotifyingAfterActivity ( ) {
		KillTimer ( );
	}

	private void KillTimer ( ) {
		if ( timer != null ) {
			timer.Tick -= timer_Tick;
			timer.Stop ( );
			timer = null;
		}
	}

	private void timer_Tick ( object sender, EventArgs e ) {
		DateTime	dtLastUserAction;

		lock ( lockTime ) {
			dtLastUserAction = dtLastUserActionUTC;
		}

		//	user active in the last second
		TimeSpan	tsBelongingToLastAction	= DateTime.UtcNow.Subtract(dtLastUserAction);
		// With autoStop false, the action runs again on every tick that follows activity.
		if ( tsBelongingToLastAction.TotalSeconds <= 1 ) {
			if ( actionToTake != null )
				actionToTake();

			if ( autoStopTimer )
				KillTimer ( );
		}
	}
}
}
