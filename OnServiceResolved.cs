/*
 * Declares a handler type receiving a sender and Mono.Zeroconf resolved-service event arguments.
 */
using Mono.Zeroconf;

namespace FamiliesSync
{
    public delegate void OnServiceResolvedDelegate(object o, ServiceResolvedEventArgs args);
}
