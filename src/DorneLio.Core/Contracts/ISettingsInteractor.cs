/*
 * Declares a sectioned settings table read by section and row index, with IndicesAreOk checking a
 * section-row pair.
 */
namespace DorneLio.Core.Contracts
{
    public interface ISettingsInteractor
    {
        int GetSettingsSectionCount();
        string GetHeadingKeyForSection(int sectionIdx);
        int GetRowcountForSection(int sectionIdx);
        string GetRowKeyForSection(int sectionIdx, int rowIdx);
        bool IndicesAreOk(int sectionIdx, int rowIdx);
    }
}
