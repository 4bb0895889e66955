/*
 * Drives AppServiceTask end to end through the stubbed host: each test builds a task instance,
 * runs the task on a fresh connection and sends ValueSet messages as the calling app would.
 * Because the stub connection raises RequestReceived inside SendMessageAsync, a reply is either
 * finished when Send returns or never finishes, so tests check IsCompleted instead of awaiting.
 * Responses are compared as JSON text, so key order and escaping matter. The static in-memory
 * locker outlives each test, so every test uses resource and user names that no other test uses.
 */
using System.Threading.Tasks;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.Foundation.Collections;
using Xunit;

namespace ZenleNex.Tests
{
    /// <summary>
    /// Each test starts the task as the host does and sends its requests over the connection, as
    /// the calling app does. The locker is shared by the whole run, so each test has its own names.
    /// </summary>
    public class AppServiceTaskTests
    {
        /// <summary>
        /// Package family name of a caller that the service answers; Ask always sends as this
        /// caller.
        /// </summary>
        private const string StoreApp = "AlmeLia.SoltaZo_kejf07qmg0jnm";

        /// <summary>
        /// Sets the trigger details before Run, as the host does, and hands back the connection for
        /// sending; the test keeps the instance so it can cancel the task later.
        /// </summary>
        private static AppServiceConnection Start(string caller, BackgroundTaskInstance taskInstance)
        {
            var connection = new AppServiceConnection();
            taskInstance.TriggerDetails = new AppServiceTriggerDetails { CallerPackageFamilyName = caller, AppServiceConnection = connection };
            new AppServiceTask().Run(taskInstance);
            return connection;
        }

        /// <summary>
        /// Fields come as alternating name and value pairs, so ("command", "x", "username", "ann")
        /// gives two entries; an odd count throws IndexOutOfRangeException on the last name, and a
        /// repeated name throws from Dictionary.Add.
        /// </summary>
        private static Task<ValueSet> Send(AppServiceConnection connection, params object[] fields)
        {
            var message = new ValueSet();
            for (int i = 0; i < fields.Length; i += 2)
            {
                message.Add((string)fields[i], fields[i + 1]);
            }
            return connection.SendMessageAsync(message);
        }

        /// <summary>Sends as the approved store app and gives back the "response" text.</summary>
        private static string Ask(params object[] fields)
        {
            // Each call starts a new task on a new connection, so nothing but the locker carries
            // over between calls.
            var reply = Send(Start(StoreApp, new BackgroundTaskInstance()), fields);
            // The stub answers inside SendMessageAsync, so an unanswered request fails here
            // instead of blocking on Result.
            Assert.True(reply.IsCompleted);
            return (string)reply.Result["response"];
        }

        [Fact]
        public void SetKeyStoresTheKeyThatGetKeyGives()
        {
            Assert.Equal("{}", Ask("command", "windows-hello-set-key", "username", "set-ann", "encryptionKey", "k1"));
            Assert.Equal("{\"encryptionKey\":\"k1\"}", Ask("command", "windows-hello-get-key", "username", "set-ann"));
            // This call leaves out encryptionKey and must get an error object instead of an empty
            // reply.
            Assert.StartsWith("{\"error\":", Ask("command", "windows-hello-set-key", "username", "set-bob"));
        }

        [Fact]
        public void GetKeyOfUnknownUserGivesError()
        {
            Assert.StartsWith("{\"error\":", Ask("command", "windows-hello-get-key", "username", "get-nobody"));
        }

        [Fact]
        public void CheckKeyTellsWhetherUserHasKey()
        {
            Ask("command", "windows-hello-set-key", "username", "check-ann", "encryptionKey", "k1");
            Assert.Equal("{\"enabled\":true}", Ask("command", "windows-hello-check-key", "username", "check-ann"));
            Assert.Equal("{\"enabled\":false}", Ask("command", "windows-hello-check-key", "username", "check-nobody"));
        }

        [Fact]
        public void DeleteKeyRemovesKeyAndIgnoresUnknownUser()
        {
            Ask("command", "windows-hello-set-key", "username", "delete-ann", "encryptionKey", "k1");
            Assert.Equal("{}", Ask("command", "windows-hello-delete-key", "username", "delete-ann"));
            Assert.Equal("{\"enabled\":false}", Ask("command", "windows-hello-check-key", "username", "delete-ann"));
            // Deleting again after the key is gone still gives "{}", although PasswordVault.Remove
            // throws when nothing matches.
            Assert.Equal("{}", Ask("command", "windows-hello-delete-key", "username", "delete-ann"));
        }

        [Fact]
        public void AddStoresCredentialAndNeedsPassword()
        {
            Assert.Equal("{}", Ask("command", "credential-locker-add", "resource", "add-mail", "username", "ann", "password", "pw1"));
            Assert.Equal("{\"credential\":{\"resource\":\"add-mail\",\"username\":\"ann\",\"password\":\"pw1\"}}",
                Ask("command", "credential-locker-retrieve", "resource", "add-mail", "username", "ann"));
            // No password field is sent, so the request must fail.
            Assert.StartsWith("{\"error\":", Ask("command", "credential-locker-add", "resource", "add-mail", "username", "bob"));
        }

        [Fact]
        public void RetrieveOfUnknownCredentialGivesError()
        {
            Assert.StartsWith("{\"error\":", Ask("command", "credential-locker-retrieve", "resource", "retrieve-mail", "username", "nobody"));
        }

        [Fact]
        public void RemoveDeletesCredentialAndFailsWhenNoneIsLeft()
        {
            Ask("command", "credential-locker-add", "resource", "remove-mail", "username", "ann", "password", "pw1");
            Assert.Equal("{}", Ask("command", "credential-locker-remove", "resource", "remove-mail", "username", "ann"));
            Assert.StartsWith("{\"error\":", Ask("command", "credential-locker-retrieve", "resource", "remove-mail", "username", "ann"));
            Assert.StartsWith("{\"error\":", Ask("command", "credential-locker-remove", "resource", "remove-mail", "username", "ann"));
        }

        [Fact]
        public void FindAllByResourceGivesEveryUserOfResource()
        {
            Ask("command", "credential-locker-add", "resource", "by-resource-mail", "username", "ann", "password", "pw1");
            Ask("command", "credential-locker-add", "resource", "by-resource-mail", "username", "bob", "password", "pw2");
            // Expected in add order, ann then bob, since the locker keeps a list in insertion
            // order; passwords appear even though the locker's finds return credentials with empty
            // passwords.
            Assert.Equal("{\"credentials\":[{\"resource\":\"by-resource-mail\",\"username\":\"ann\",\"password\":\"pw1\"},"
                + "{\"resource\":\"by-resource-mail\",\"username\":\"bob\",\"password\":\"pw2\"}]}",
                Ask("command", "credential-locker-find-all-by-resource", "resource", "by-resource-mail"));
            Assert.StartsWith("{\"error\":", Ask("command", "credential-locker-find-all-by-resource", "resource", "by-resource-none"));
        }

        [Fact]
        public void FindAllByUsernameGivesEveryResourceOfUser()
        {
            Ask("command", "credential-locker-add", "resource", "mail", "username", "by-username-ann", "password", "pw1");
            Ask("command", "credential-locker-add", "resource", "chat", "username", "by-username-ann", "password", "pw2");
            Assert.Equal("{\"credentials\":[{\"resource\":\"mail\",\"username\":\"by-username-ann\",\"password\":\"pw1\"},"
                + "{\"resource\":\"chat\",\"username\":\"by-username-ann\",\"password\":\"pw2\"}]}",
                Ask("command", "credential-locker-find-all-by-username", "username", "by-username-ann"));
            Assert.StartsWith("{\"error\":", Ask("command", "credential-locker-find-all-by-username", "username", "by-username-nobody"));
        }

        [Fact]
        public void RetrieveAllGivesEveryCredentialWithPassword()
        {
            Ask("command", "credential-locker-add", "resource", "all-mail", "username", "ann", "password", "pw1");
            // The shared locker also holds other tests' credentials, so the reply is checked only
            // for its start and for this test's entry.
            var response = Ask("command", "credential-locker-retrieve-all");
            Assert.StartsWith("{\"credentials\":[", response);
            Assert.Contains("{\"resource\":\"all-mail\",\"username\":\"ann\",\"password\":\"pw1\"}", response);
        }

        [Fact]
        public void OnlyApprovedCallersWithKnownStringCommandsAreAnswered()
        {
            // A second package family name whose known commands are answered.
            var standalone = Start("AlmeLia.SoltaZo_zwgt23r867e2p", new BackgroundTaskInstance());
            Assert.True(Send(standalone, "command", "windows-hello-check-key", "username", "caller-ann").IsCompleted);
            // Unanswered requests never complete: an unknown command, a non-string command and a
            // missing command all leave the task pending.
            Assert.False(Send(standalone, "command", "windows-hello-unknown").IsCompleted);
            Assert.False(Send(standalone, "command", 42).IsCompleted);
            Assert.False(Send(standalone, "username", "caller-ann").IsCompleted);

            // Ends as StoreApp does but has another name, and even a known command from it gets no
            // reply.
            var other = Start("Other.App_kejf07qmg0jnm", new BackgroundTaskInstance());
            Assert.False(Send(other, "command", "windows-hello-check-key", "username", "caller-ann").IsCompleted);
        }

        /// <summary>
        /// For either caller the deferral is not completed after Start, and Cancel, which raises
        /// Canceled synchronously in the stub, must complete it.
        /// </summary>
        [Theory]
        [InlineData(StoreApp)]
        [InlineData("Other.App_kejf07qmg0jnm")]
        public void CancelingTaskCompletesItsDeferral(string caller)
        {
            var taskInstance = new BackgroundTaskInstance();
            Start(caller, taskInstance);
            Assert.False(taskInstance.DeferralCompleted);
            taskInstance.Cancel(BackgroundTaskCancellationReason.Abort);
            Assert.True(taskInstance.DeferralCompleted);
        }
    }
}
