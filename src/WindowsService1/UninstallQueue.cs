/*
 * Runs quiet uninstall commands, using an in-memory queue for this pass and the pending_quiet
 * setting as the list of commands not yet done. EnqueueCommand adds to both. ExecuteCommands
 * drains the queue and removes each success from pending_quiet. HourCheckup re-runs every command
 * still in pending_quiet. Commands are matched by their exact string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WindowsService1
{
    static class UninstallQueue
    {
        /// <summary>
        /// Holds only commands queued in this process. pending_quiet is the list HourCheckup
        /// retries from.
        /// </summary>
        private static readonly Queue<uninstallCommand> commandQueue = new Queue<uninstallCommand>();

        public static void EnqueueCommand(uninstallCommand command)
        {
            // Enfileire o comando na fila.
            commandQueue.Enqueue(command);

            // The same command can be queued twice, but it is listed only once in pending_quiet.
            if (!Properties.Settings.Default.pending_quiet.Contains(command.command))
            {
                Properties.Settings.Default.pending_quiet.Add(command.command);
            }
        }

        public static async Task<bool> ExecuteCommands()
        {
            while (commandQueue.Count > 0)
            {
                // Remova o próximo comando da fila.
                uninstallCommand uninstall = commandQueue.Dequeue();

                bool uninstalled = await TerminalExecutor.ExecuteCommandAsync(uninstall.command);

                // A failed command stays in pending_quiet, so the hourly checkup retries it.
                if (!uninstalled)
                {
                    Log.Info("Couldnt quietly uninstall " + uninstall.appName);
                } else
                {
                    Properties.Settings.Default.pending_quiet.Remove(uninstall.command);
                    Log.Info(uninstall.appName + " uninstalled successfully");
                }
            }

            return true;
        }

        public static async Task<bool> HourCheckup ()
        {
            try
            {
                var quiet = Properties.Settings.Default.pending_quiet;

                if (quiet == null) throw new System.Exception("Pending Quiet is null");

                // Cast and ToList take a copy, so removing entries inside the loop does not
                // invalidate the enumeration.
                foreach (string unistall in quiet.Cast<string>().ToList())
                {
                    bool uninstalled = await TerminalExecutor.ExecuteCommandAsync(unistall);

                    if (!uninstalled)
                    {
                        Log.Info (unistall + " didnt executed successfully");
                    } else
                    {
                        Log.Info (unistall + " executed successfully");
                        Properties.Settings.Default.pending_quiet.Remove(unistall);
                    }
                }

                return true;
            } catch
            {
                return false;
            }
        }

    }

    /// <summary>
    /// Holds one uninstall command, its type and the app name. Only the Quiet type is queued for
    /// execution, while RequiredInteraction commands are recorded in pending_manual instead.
    /// </summary>
    class uninstallCommand
    {
        public string command;
        public UninstallType type;
        public string appName;

        public uninstallCommand (string cmd, UninstallType typeUn, string appNameUn)
        {
            this.command = cmd;
            this.type = typeUn;
            this.appName = appNameUn;
        }

        public enum UninstallType
        {
            Quiet,
            RequiredInteraction
        }
    }
}
