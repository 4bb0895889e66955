/*
 * Exposes the Windows PasswordVault through app service commands, with one public handler per
 * command-name constant. Each handler passes the incoming message to a private worker, which turns
 * it into a typed request object and runs a vault operation. The handler then puts either the
 * result or the exception message into a JSON object. That object is serialized under the single
 * "response" key and sent back. No vault instance or other state is kept between calls: each
 * worker opens a fresh PasswordVault.
 */
using System;
using System.Collections.Generic;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;
using Windows.Data.Json;
using Windows.Security.Credentials;

namespace ZenleNex
{
    class CredentialLocker
    {
        /// <summary>
        /// Command-name strings that pair with the handlers below, in the same order: add, find by
        /// resource, find by user name, remove, retrieve one, retrieve all.
        /// </summary>
        public const string AddCommandName = "credential-locker-add";
        public const string FindAllByResourceCommandName = "credential-locker-find-all-by-resource";
        public const string FindAllByUsernameCommandName = "credential-locker-find-all-by-username";
        public const string RemoveCommandName = "credential-locker-remove";
        public const string RetrieveCommandName = "credential-locker-retrieve";
        public const string RetrieveAllCommandName = "credential-locker-retrieve-all";

        /// <summary>
        /// Builds a credential from the request's resource, user name and password, then stores it
        /// in the vault. It returns nothing, so success is signalled only by the absence of an
        /// error.
        /// </summary>
        private static void Add(ValueSet message) {
            var request = new CredentialLockerAddRequest(
                message
            );

            var passwordVault = new PasswordVault();
            var passwordCredential = new PasswordCredential(
                request.Resource,
                request.UserName,
                request.Password
            );
            passwordVault.Add(passwordCredential);
        }

        /// <summary>
        /// Async void, so callers cannot await it or observe its failure. On success replyData
        /// stays empty and the client receives the text "{}". On failure the client receives
        /// {"error":"&lt;exception message&gt;"}.
        /// </summary>
        public async static void AddCommandHandler(AppServiceRequestReceivedEventArgs args) {
            var response = new ValueSet();
            var replyData = new JsonObject();

            // Parsing and vault failures both land in this catch, so the client still gets a reply
            // carrying the error text instead of no reply at all.
            try {
                Add(args.Request.Message);
            } catch(Exception ex) {
                replyData.Add("error", JsonValue.CreateStringValue(ex.Message));
            }

            // The reply is JSON text stored as one string value, not a nested ValueSet, so the
            // client must parse it.
            response.Add("response", replyData.Stringify());
            await args.Request.SendResponseAsync(response);
        }

        /// <summary>
        /// Returns a JSON array holding one object per vault entry for the resource. Each object
        /// has the keys resource, username and password.
        /// </summary>
        private static IJsonValue FindAllByResource(ValueSet message) {
            var request = new CredentialLockerFindAllByResourceRequest(
                message
            );

            var passwordVault = new PasswordVault();

            var passwordCredentials = passwordVault.FindAllByResource(
                request.Resource
            );

            var credentials = new JsonArray();

            foreach(var passwordCredential in passwordCredentials) {
                // Credentials returned by a PasswordVault find do not carry their password until
                // RetrievePassword is called. Without this call, the "password" field would hold
                // an empty value.
                passwordCredential.RetrievePassword();
                var credential = new JsonObject();
                credential.Add("resource", JsonValue.CreateStringValue(passwordCredential.Resource));
                credential.Add("username", JsonValue.CreateStringValue(passwordCredential.UserName));
                credential.Add("password", JsonValue.CreateStringValue(passwordCredential.Password));
                credentials.Add(credential);
            }

            return credentials;
        }

        /// <summary>
        /// On success the reply is {"credentials":[...]}, and on failure {"error":"..."}. The two
        /// never appear together, because "credentials" is added only after the lookup returns
        /// without throwing.
        /// </summary>
        public async static void FindAllByResourceCommandHandler(AppServiceRequestReceivedEventArgs args) {
            var response = new ValueSet();
            var replyData = new JsonObject();

            try {
                var credentials = FindAllByResource(args.Request.Message);
                replyData.Add("credentials", credentials);
            } catch(Exception ex) {
                replyData.Add("error", JsonValue.CreateStringValue(ex.Message));
            }

            response.Add("response", replyData.Stringify());
            await args.Request.SendResponseAsync(response);
        }
        /// <summary>
        /// Same shape as the resource search, but matches vault entries by user name, so one user
        /// can yield entries from several resources.
        /// </summary>
        private static IJsonValue FindAllByUsername(ValueSet message) {
            var request = new CredentialLockerFindAllByUsernameRequest(
                message
            );

            var passwordVault = new PasswordVault();

            var passwordCredentials = passwordVault.FindAllByUserName(
                request.UserName
            );

            var credentials = new JsonArray();

            foreach(var passwordCredential in passwordCredentials) {
                // As in the resource search, the password is loaded explicitly before it is
                // serialized.
                passwordCredential.RetrievePassword();
                var credential = new JsonObject();
                credential.Add("resource", JsonValue.CreateStringValue(passwordCredential.Resource));
                credential.Add("username", JsonValue.CreateStringValue(passwordCredential.UserName));
                credential.Add("password", JsonValue.CreateStringValue(passwordCredential.Password));
                credentials.Add(credential);
            }

            return credentials;
        }

        public async static void FindAllByUsernameCommandHandler(AppServiceRequestReceivedEventArgs args) {
            var response = new ValueSet();
            var replyData = new JsonObject();

            try {
                var credentials = FindAllByUsername(args.Request.Message);
                replyData.Add("credentials", credentials);
            } catch(Exception ex) {
                replyData.Add("error", JsonValue.CreateStringValue(ex.Message));
            }

            response.Add("response", replyData.Stringify());
            await args.Request.SendResponseAsync(response);
        }

        /// <summary>
        /// Builds a credential from all three request fields and passes it to the vault's Remove.
        /// </summary>
        private static void Remove(ValueSet message) {
            var request = new CredentialLockerRemoveRequest(
                message
            );

            var passwordVault = new PasswordVault();
            var passwordCredential = new PasswordCredential(
                request.Resource,
                request.UserName,
                request.Password
            );
            passwordVault.Remove(passwordCredential);
        }

        /// <summary>
        /// Reply follows the add handler: "{}" on success, or an "error" field on failure.
        /// </summary>
        public async static void RemoveCommandHandler(AppServiceRequestReceivedEventArgs args) {
            var response = new ValueSet();
            var replyData = new JsonObject();

            try {
                Remove(args.Request.Message);
            } catch(Exception ex) {
                replyData.Add("error", JsonValue.CreateStringValue(ex.Message));
            }

            response.Add("response", replyData.Stringify());
            await args.Request.SendResponseAsync(response);
        }

        /// <summary>
        /// Unpacks the message and delegates to the string overload, which RetrieveAll also uses
        /// for each entry.
        /// </summary>
        private static IJsonValue Retrieve(ValueSet message) {
            var request = new CredentialLockerRetrieveRequest(
                message
            );

            return Retrieve(
                request.Resource,
                request.UserName
            );
        }

        /// <summary>
        /// Looks up exactly one credential by resource and user name and returns it as a single
        /// JSON object, not an array.
        /// </summary>
        private static IJsonValue Retrieve(string resource, string username) {
            var passwordVault = new PasswordVault();

            var passwordCredential = passwordVault.Retrieve(
                resource,
                username
            );

            var credential = new JsonObject();
            credential.Add("resource", JsonValue.CreateStringValue(passwordCredential.Resource));
            credential.Add("username", JsonValue.CreateStringValue(passwordCredential.UserName));
            credential.Add("password", JsonValue.CreateStringValue(passwordCredential.Password));

            return credential;
        }

        /// <summary>
        /// On success the key is the singular "credential" and holds one object, unlike the array
        /// replies of the find and retrieve-all commands.
        /// </summary>
        public async static void RetrieveCommandHandler(AppServiceRequestReceivedEventArgs args) {
            var response = new ValueSet();
            var replyData = new JsonObject();

            try {
                var credential = Retrieve(args.Request.Message);
                replyData.Add("credential", credential);
            } catch(Exception ex) {
                replyData.Add("error", JsonValue.CreateStringValue(ex.Message));
            }

            response.Add("response", replyData.Stringify());
            await args.Request.SendResponseAsync(response);
        }

        /// <summary>
        /// Lists every vault entry, then fetches each one again by resource and user name. This way
        /// every element is built by the same single-retrieve path. Example: a vault with two
        /// entries yields an array of two objects.
        /// </summary>
        private static IJsonValue RetrieveAll() {
            var passwordVault = new PasswordVault();

            var passwordCredentials = passwordVault.RetrieveAll();

            var credentials = new JsonArray();

            // If any one lookup throws, the whole call fails and the handler returns only an
            // error. Partial results are never returned.
            foreach(var passwordCredential in passwordCredentials) {
                var credential = Retrieve(
                    passwordCredential.Resource,
                    passwordCredential.UserName
                );
                credentials.Add(credential);
            }

            return credentials;
        }

         /// <summary>
         /// On success the reply is {"credentials":[...]} covering the whole vault. An empty vault
         /// gives an empty array.
         /// </summary>
         public async static void RetrieveAllCommandHandler(AppServiceRequestReceivedEventArgs args) {
            var response = new ValueSet();
            var replyData = new JsonObject();

            try {
                var credentials = RetrieveAll();
                replyData.Add("credentials", credentials);
            } catch(Exception ex) {
                replyData.Add("error", JsonValue.CreateStringValue(ex.Message));
            }

            response.Add("response", replyData.Stringify());
            await args.Request.SendResponseAsync(response);
        }

   }
}
