/*
 * Written for this build (the first commit uses it and lacks it): who holds the lease of a
 * configuration-server path (SystemDataServerClient.RequestLease).
 */
namespace Britetec.SystemData
{
    public enum LeaseState
    {
        Free,
        Owner,
        Occupied
    }
}
