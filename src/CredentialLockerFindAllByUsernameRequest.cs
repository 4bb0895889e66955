/*
 * Reads the optional "username" entry from a message. An absent or non-string value leaves
 * UserName null.
 */
using Windows.Foundation.Collections;

namespace ZenleNex
{
    class CredentialLockerFindAllByUsernameRequest {
        public string UserName { get; set; }

        public CredentialLockerFindAllByUsernameRequest(ValueSet message) {
            if(message.TryGetValue("username", out var username)) {
                UserName = username as string;
            }
        }
    }
}
