/*
 * Static entry points that turn player commands (play, stop, pause, next, previous) into calls on
 * the shared ItemDisplayAndPlayerBusinessLogic instance. All actions share one flag, so a command
 * that arrives while another is still running inside the business logic is dropped, not queued.
 * The CanExecute methods read the current display or player data model to decide whether a control
 * may be enabled. ExecutePlayerCommand routes an enum value to the matching action.
 */
using System.Windows;
using BelsaTra.Utils;
using GlobalPlayer;
namespace IxroVex
{
    public class PlayerControlCommands
    {
        /// <summary>
        /// Shared by all five actions: while any one of them runs, every other call returns at
        /// once, so a Stop re-entered from within Play does nothing. The flag is a plain static
        /// bool, not a lock.
        /// </summary>
        private static bool commandHandlingInProgress = false;
        /// <summary>
        /// Read once, when the class is first used, so every command goes to the same business
        /// logic instance.
        /// </summary>
        private static ItemDisplayAndPlayerBusinessLogic BusinessLogic = ItemDisplayAndPlayerBusinessLogic.Instance;
        // =============== PlayItem =================
        public static void Play()
        {
            if (commandHandlingInProgress)
            {
                return;
            }
            commandHandlingInProgress = true;
            BusinessLogic.Play();
            commandHandlingInProgress = false;
        }
        public static bool CanExecutePlay()
        {
            // The cast requires the current display item to be a PlayableItem.
            return ((PlayableItem)BusinessLogic.DisplayItem_DataModel.CurrentDisplayItem).CanStartPlay;
        }
        // =============== Stop =================
        public static void Stop()
        {
            if (commandHandlingInProgress)
            {
                return;
            }
            commandHandlingInProgress = true;
            BusinessLogic.Stop();
            commandHandlingInProgress = false;
        }
        public static bool CanExecuteStop()
        {
            // Whether Stop and Pause are allowed comes from the player data model of the item now
            // playing, not from the displayed item.
            return BusinessLogic.PlayingItem_DataModel.CurrentPlayerDataModel.IsStopAllowed;
        }
        // =============== Pause =================
        public static void Pause()
        {
            if (commandHandlingInProgress)
            {
                return;
            }
            commandHandlingInProgress = true;
            BusinessLogic.Pause();
            commandHandlingInProgress = false;
        }
        public static bool CanExecutePause()
        {
            return BusinessLogic.PlayingItem_DataModel.CurrentPlayerDataModel.IsPauseAllowed;
        }
        // =============== Next =================
        public static void Next()
        {
            if (commandHandlingInProgress)
            {
                return;
            }
            commandHandlingInProgress = true;
            BusinessLogic.Next();
            commandHandlingInProgress = false;
        }
        // =============== Previous =================
        public static void Previous()
        {
            if (commandHandlingInProgress)
            {
                return;
            }
            commandHandlingInProgress = true;
            BusinessLogic.Previous();
            commandHandlingInProgress = false;
        }
        // =============== Commands =================

        public enum PlayerControlCommand
        {
            PlayerControlCommand_Play,
            PlayerControlCommand_Stop,
            PlayerControlCommand_Pause,
            PlayerControlCommand_Next,
            PlayerControlCommand_Previous
        };
        public static void ExecutePlayerCommand(PlayerControlCommand playerCommand)
        {
            // Values other than the five listed fall through the switch and do nothing.
            switch (playerCommand)
            {
                case PlayerControlCommand.PlayerControlCommand_Play:
                    Play();
                    break;
                case PlayerControlCommand.PlayerControlCommand_Stop:
                    Stop();
                    break;
                case PlayerControlCommand.PlayerControlCommand_Pause:
                    Pause();
                    break;
                case PlayerControlCommand.PlayerControlCommand_Next:
                    Next();
                    break;
                case PlayerControlCommand.PlayerControlCommand_Previous:
                    Previous();
                    break;
            }
        }
    }
}
