// Stand-in for Windows.Foundation.Collections.ValueSet, the Windows Runtime's message type:
// a plain string-to-object dictionary.
using System.Collections.Generic;

namespace Windows.Foundation.Collections
{
    public sealed class ValueSet : Dictionary<string, object>
    {
    }
}
