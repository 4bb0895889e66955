/*
 * Copies the "resource", "username" and "password" entries of a message into properties for the
 * remove command. A missing key, or a value that is not a string, leaves the matching property
 * null.
 */
using Windows.Foundation.Collections;

namespace ZenleNex
{
    class CredentialLockerRemoveRequest {
        public string Resource { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public CredentialLockerRemoveRequest(ValueSet message) {
            if(message.TryGetValue("resource", out var resource)) {
                Resource = resource as string;
            }
            if(message.TryGetValue("username", out var username)) {
                UserName = username as string;
            }
            if(message.TryGetValue("password", out var password)) {
                Password = password as string;
            }
        }
    }
}
