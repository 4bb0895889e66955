/*
 * Reads the optional "resource" entry from a message. An absent or non-string value leaves
 * Resource null.
 */
using Windows.Foundation.Collections;

namespace ZenleNex
{
    class CredentialLockerFindAllByResourceRequest {
        public string Resource { get; set; }

        public CredentialLockerFindAllByResourceRequest(ValueSet message) {
            if(message.TryGetValue("resource", out var resource)) {
                Resource = resource as string;
            }
        }
    }
}
