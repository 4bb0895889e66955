/*
 * Reads the "resource" and "username" entries used to look up one credential. Either property
 * stays null when its key is missing or its value is not a string.
 */
using Windows.Foundation.Collections;

namespace ZenleNex
{
    class CredentialLockerRetrieveRequest {
        public string Resource { get; set; }
        public string UserName { get; set; }

        public CredentialLockerRetrieveRequest(ValueSet message) {
            if(message.TryGetValue("resource", out var resource)) {
                Resource = resource as string;
            }
            if(message.TryGetValue("username", out var username)) {
                UserName = username as string;
            }
        }
    }
}
