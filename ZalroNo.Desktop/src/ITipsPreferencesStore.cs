/*
 * Loads and saves whether tips are enabled, as one boolean preference.
 */
namespace ZalroNo.Desktop;

public interface ITipsPreferencesStore
{
    bool LoadTipsEnabled();

    void SaveTipsEnabled(bool enabled);
}
