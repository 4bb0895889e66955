/*
 * Stores, reads, checks and removes a per-user encryption key in the Windows credential locker for
 * four app-service commands. Each public handler passes the request message to a private helper,
 * which parses it through a small request class (keyed on "username", plus "encryptionKey" when
 * storing) and calls PasswordVault under one fixed resource name. The helper's result, or the
 * exception message under "error", goes into a JSON object that is stringified into the reply's
 * "response" entry. Calls share no state; each helper creates its own vault instance.
 */
using System;
using System.Collections.Generic;
using Windows.ApplicationModel.AppService;
using Windows.Data.Json;
using Windows.Foundation.Collections;
using Windows.Security.Credentials;

namespace ZenleNex
{
    class WindowsHello
    {
        public const string CheckKeyCommandName = "windows-hello-check-key";
        public const string DeleteKeyCommandName = "windows-hello-delete-key";
        public const string GetKeyCommandName = "windows-hello-get-key";
        public const string SetKeyCommandName = "windows-hello-set-key";

        /// <summary>
        /// Reports whether a non-empty password is stored for the user. Retrieve throws when no
        /// credential exists, and that or any other failure falls through to false.
        /// </summary>
        static bool CheckKey(ValueSet message)
        {
            try
            {
                var request = new WindowsHelloCheckKeyRequest(message);
                PasswordVault passwordVault = new PasswordVault();
                // All four helpers use this same resource name, so a key written by SetKey is only
                // found by the others while these strings match.
                const string resource = "KeeperWindowsHello";
                if (!string.IsNullOrEmpty(passwordVault.Retrieve(resource, request.UserName).Password))
                {
                   return true;
                }
            } catch (Exception) {}

            return false;
        }

        /// <summary>
        /// Replies with {"enabled": true|false}. CheckKey catches its own exceptions, so an absent
        /// key gives enabled false with no error field.
        /// </summary>
        public static async void CheckKeyCommandHandler(AppServiceRequestReceivedEventArgs args)
        {
            ValueSet response = new ValueSet();
            var enabledJson = new JsonObject();
            try
            {
                bool value = CheckKey(args.Request.Message);
                enabledJson.Add("enabled", JsonValue.CreateBooleanValue(value));
            }
            catch (Exception e)
            {
                enabledJson.Add("error", JsonValue.CreateStringValue(e.Message));
                enabledJson.Add("enabled", JsonValue.CreateBooleanValue(false));
            }
            response.Add("response", enabledJson.Stringify());
            await args.Request.SendResponseAsync(response);
        }

        /// <summary>
        /// Retrieve must run first because Remove takes the stored credential object. If the user
        /// has no entry, the exception is swallowed, so deleting an absent key ends without an
        /// error.
        /// </summary>
        static void DeleteKey(ValueSet message)
        {
            try
            {
                var request = new WindowsHelloDeleteKeyRequest(message);
                PasswordVault passwordVault = new PasswordVault();
                const string resource = "KeeperWindowsHello";
                var passwordCredential = passwordVault.Retrieve(resource, request.UserName);
                passwordVault.Remove(passwordCredential);

            } catch {}
        }

        /// <summary>
        /// An empty JSON object, stringified as {}, is the reply when no exception reaches this
        /// handler.
        /// </summary>
        public static async void DeleteKeyCommandHandler(AppServiceRequestReceivedEventArgs args)
        {
            ValueSet response = new ValueSet();
            var jsonResponse = new JsonObject();
            try
            {
                DeleteKey(args.Request.Message);
            }
            catch (Exception e)
            {
                jsonResponse.Add("error", JsonValue.CreateStringValue(e.Message));
            }
            response.Add("response", jsonResponse.Stringify());
            await args.Request.SendResponseAsync(response);
        }

        /// <summary>
        /// Unlike CheckKey, this lets Retrieve's exception escape, so the handler can report why
        /// the key could not be read.
        /// </summary>
        static string GetKey(ValueSet message)
        {
            var request = new WindowsHelloGetKeyRequest(message);
            PasswordVault passwordVault = new PasswordVault();
            const string resource = "KeeperWindowsHello";
            return passwordVault.Retrieve(resource, request.UserName).Password;
        }

        /// <summary>
        /// On success the reply is {"encryptionKey": "&lt;stored password&gt;"}. On failure only
        /// "error" is present, with no encryptionKey field.
        /// </summary>
        public static async void GetKeyCommandHandler(AppServiceRequestReceivedEventArgs args)
        {
            ValueSet response = new ValueSet();
            var keyJson = new JsonObject();
            try
            {
                string key = GetKey(args.Request.Message);
                keyJson.Add("encryptionKey", JsonValue.CreateStringValue(key));
            }
            catch (Exception e)
            {
                keyJson.Add("error", JsonValue.CreateStringValue(e.Message));
            }
            response.Add("response", keyJson.Stringify());
            await args.Request.SendResponseAsync(response);
        }

        /// <summary>
        /// Saves the key as the password of a credential under the shared resource name and the
        /// given username. Exceptions from the constructor or from Add reach the handler.
        /// </summary>
        static void SetKey(ValueSet message)
        {
            var request = new WindowsHelloSetKeyRequest(message);
            PasswordVault passwordVault = new PasswordVault();
            const string resource = "KeeperWindowsHello";
            PasswordCredential passwordCredential = new PasswordCredential(resource, request.UserName, request.Key);
            passwordVault.Add(passwordCredential);
        }

        /// <summary>
        /// Replies with {} on success or {"error": message} on failure.
        /// </summary>
        public static async void SetKeyCommandHandler(AppServiceRequestReceivedEventArgs args)
        {
            ValueSet response = new ValueSet();
            var jsonResponse = new JsonObject();
            try
            {
                SetKey(args.Request.Message);
            }
            catch (Exception e)
            {
                jsonResponse.Add("error", JsonValue.CreateStringValue(e.Message));
            }
            response.Add("response", jsonResponse.Stringify());
            await args.Request.SendResponseAsync(response);
        }
    }

    /// <summary>
    /// A missing "username" entry or a non-string value leaves UserName null.
    /// </summary>
    class WindowsHelloCheckKeyRequest
    {
        public string UserName { get; set; }

        public WindowsHelloCheckKeyRequest(Windows.Foundation.Collections.ValueSet message)
        {
            if (message.TryGetValue("username", out var userNameValue))
            {
                UserName = userNameValue as string;
            }
        }
    }

    class WindowsHelloDeleteKeyRequest
    {
        public string UserName { get; set; }

        public WindowsHelloDeleteKeyRequest(Windows.Foundation.Collections.ValueSet message)
        {
            if (message.TryGetValue("username", out var userNameValue))
            {
                UserName = userNameValue as string;
            }
        }
    }

    class WindowsHelloGetKeyRequest
    {
        public string UserName { get; set; }

        public WindowsHelloGetKeyRequest(Windows.Foundation.Collections.ValueSet message)
        {
            if (message.TryGetValue("username", out var userNameValue))
            {
                UserName = userNameValue as string;
            }
        }
    }

    /// <summary>
    /// Both entries are optional in the message, and each property stays null when its entry is
    /// absent or not a string.
    /// </summary>
    class WindowsHelloSetKeyRequest
    {
        public string UserName { get; set; }
        public string Key { get; set; }

        public WindowsHelloSetKeyRequest(Windows.Foundation.Collections.ValueSet message)
        {
            if (message.TryGetValue("username", out var userNameValue))
            {
                UserName = userNameValue as string;
            }
            if (message.TryGetValue("encryptionKey", out var key))
            {
                Key = key as string;
            }
        }
    }
}
