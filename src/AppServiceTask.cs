/*
 * Runs as an app-service background task that accepts a connection only from a caller whose
 * package family name matches one of two constants. It then routes each incoming message by its
 * "command" value to a static handler on WindowsHello or CredentialLocker. Run takes a deferral
 * and stores the connection. The deferral is completed only when the task is canceled, so the task
 * stays alive between requests.
 */
using System;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.Foundation.Collections;

namespace ZenleNex
{
    public sealed class AppServiceTask : IBackgroundTask
    {
        /// <summary>
        /// Compared with ordinal, case-sensitive equality against the caller's package family name
        /// in Run.
        /// </summary>
        private const string AppIDStore = "AlmeLia.SoltaZo_kejf07qmg0jnm";
        private const string AppIDStandalone = "AlmeLia.SoltaZo_zwgt23r867e2p";
        /// <summary>
        /// Held from Run until OnTaskCanceled completes it.
        /// </summary>
        private BackgroundTaskDeferral backgroundTaskDeferral;
        /// <summary>
        /// Kept in a field so the connection and its RequestReceived subscription stay referenced
        /// after Run returns; it stays null when the caller is rejected.
        /// </summary>
        private AppServiceConnection appServiceConnection;

        public void Run(IBackgroundTaskInstance taskInstance)
        {
            //Take a service deferral so the service isn't terminated.
            this.backgroundTaskDeferral = taskInstance.GetDeferral();

            taskInstance.Canceled += OnTaskCanceled;
            // The as-cast yields null for any trigger that is not an app-service trigger.
            var details = taskInstance.TriggerDetails as AppServiceTriggerDetails;

            //Only process requests from our UWP app.
            if (string.Equals(details.CallerPackageFamilyName, AppIDStore) || string.Equals(details.CallerPackageFamilyName,AppIDStandalone))
            {
                // For a rejected caller no handler is attached, so its messages are never
                // answered, yet the deferral is still held.
                appServiceConnection = details.AppServiceConnection;
                appServiceConnection.RequestReceived += OnRequestReceived;
            }
        }

        private async void OnRequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            object command;
            // Messages without a "command" key are ignored without a reply.
            if(args.Request.Message.TryGetValue("command", out command))
            {
                // A non-string command value becomes null and, like an unknown name, falls to the
                // default case, which sends no response.
                switch (command as string)
                {
                    case WindowsHello.CheckKeyCommandName:
                        // Handlers receive the raw event args and are not awaited here, so any
                        // reply is left to them.
                        WindowsHello.CheckKeyCommandHandler(args);
                        break;

                    case WindowsHello.GetKeyCommandName:
                        WindowsHello.GetKeyCommandHandler(args);
                        break;

                    case WindowsHello.SetKeyCommandName:
                        WindowsHello.SetKeyCommandHandler(args);
                        break;

                    case WindowsHello.DeleteKeyCommandName:
                        WindowsHello.DeleteKeyCommandHandler(args);
                        break;

                    case CredentialLocker.AddCommandName:
                        CredentialLocker.AddCommandHandler(args);
                        break;

                    case CredentialLocker.RetrieveCommandName:
                        CredentialLocker.RetrieveCommandHandler(args);
                        break;

                    case CredentialLocker.RemoveCommandName:
                        CredentialLocker.RemoveCommandHandler(args);
                        break;

                    case CredentialLocker.FindAllByResourceCommandName:
                        CredentialLocker.FindAllByResourceCommandHandler(args);
                        break;

                    case CredentialLocker.FindAllByUsernameCommandName:
                        CredentialLocker.FindAllByUsernameCommandHandler(args);
                        break;

                    case CredentialLocker.RetrieveAllCommandName:
                        CredentialLocker.RetrieveAllCommandHandler(args);
                        break;

                    default:
                        break;
                }
            }
        }

        private void OnTaskCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            //Clean up and get ready to exit, as the background task is about to be canceled.
            if (this.backgroundTaskDeferral != null)
            {
                // Completing the deferral lets the system end the task; no handlers are
                // unsubscribed first.
                this.backgroundTaskDeferral.Complete();
            }
        }
    }
}
