/*
 * Declares string key-value preference storage: add with a boolean result, remove and retrieve.
 */
namespace DorneLio.Core.Contracts
{
    public interface IPreferencesInteractor
    {
        bool AddPreference(string key, string value);
        void RemovePreference(string key);
        string RetrievePreference(string key);
    }
}
