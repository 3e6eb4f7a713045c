/*
 * Defines the credential kinds and the one property through which a credential reports its kind.
 */
namespace DorneLio.Core.Contracts
{
    public enum CredentialType
    {
        Unassigned,
        Zalleren10Smart,
        Net2User,
        EntrySystem
    }

    public interface ICredential
    {
        CredentialType CredType { get; set; }
    }
}
