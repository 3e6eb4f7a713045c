/*
 * Declares adding a credential, fetching one by kind and device identifier, and deleting one, each
 * with a boolean result.
 */
namespace DorneLio.Core.Contracts
{
    public interface ICredentialInteractor
    {
        bool AddCredential(ICredential credential);
        ICredential RetrieveLocalCredential(CredentialType credType, string deviceId);
        bool DeleteCredential(ICredential credential, string deviceId);
    }
}
