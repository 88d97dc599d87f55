/*
 * Who holds the lease of a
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
