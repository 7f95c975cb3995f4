/*
 * Declares a second handler type with the same sender and browse-event argument signature.
 */
using Mono.Zeroconf;

namespace FamiliesSync
{
    public delegate void OnServiceRemovedDelegate(object o, ServiceBrowseEventArgs args);
}
