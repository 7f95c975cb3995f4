/*
 * Declares a handler type taking a sender and Mono.Zeroconf browse event arguments.
 */
using Mono.Zeroconf;

namespace FamiliesSync
{
    public delegate void OnServiceAddedDelegate(object o, ServiceBrowseEventArgs args);
}
