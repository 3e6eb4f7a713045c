/*
 * Defines the service item kinds and the header, body, button text and icon name each item
 * supplies; EmptyServiceItem and Zalleren10ServiceItem implement it.
 */
namespace DorneLio.Core.Contracts
{
    public enum ServiceType
    {
        Unassigned,
        Zalleren10Credential,
        AndroidBackground,
        AndroidMigrateCredential
    }

    public interface IServiceItem
    {
        ServiceType ServiceItemType { get; }

        string MessageHeader { get; }

        string MessageBody { get; }

        string ButtonTitle { get; }

        string IconResourceName { get; }
    }
}
