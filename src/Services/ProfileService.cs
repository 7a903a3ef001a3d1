/*
 * Keeps profiles per type in memory and stores each type as a JSON list under its own settings
 * key. The constructor starts loading all three types in the background. Every public member waits
 * for that load before touching the dictionary, and all dictionary access happens under one lock.
 * Each change edits the in-memory list, then saves a snapshot of that type's list.
 */
using DraraRen.Base;
using DraraRen.Interfaces;
using DraraRen.Model;

namespace DraraRen.Services;

public class ProfileService : IProfileService
{
    private const string ProfileKey = @"Profiles";

    private readonly ISettingsService _settingsService;
    private readonly Dictionary<ProfileType, List<ProfileData>> _profilesDict;
    private readonly Task _loadDataTask;
    private readonly object _lock = new();

    /// <summary>
    /// Types loaded at start; their keys come from GetKey, e.g. Profiles_Pincode.
    /// </summary>
    private static readonly ProfileType[] AllProfiles =
    [
            ProfileType.Pincode,
            ProfileType.Fingerprint,
            ProfileType.Nfc
    ];

    public ProfileService(ISettingsService settingsService)
    {
        _settingsService = settingsService;
        _profilesDict = [];
        // Started once per instance and awaited by each member before any access.
        _loadDataTask = Task.Run(LoadDataAsync);
    }

    public async Task<IReadOnlyCollection<ProfileData>> GetAllAsync(ProfileType profileType)
    {
        await _loadDataTask;

        List<ProfileData> profiles;
        lock (_lock)
        {
            _profilesDict.TryGetValue(profileType, out profiles);

            // Returns a new list sorted by name, with null items or names first, so callers never
            // hold the stored list; a type absent from the dictionary yields an empty list.
            return profiles == null
                ? new List<ProfileData>().AsReadOnly()
                : profiles.OrderBy(item => item?.Name).ToList().AsReadOnly();
        }
    }

    public async Task AddOrUpdateProfileAsync(ProfileType profileType, ProfileData profile)
    {
        await _loadDataTask;
        lock (_lock)
        {
            _profilesDict.TryGetValue(profileType, out List<ProfileData> profiles);
            // Removing then adding makes this an upsert by Id: an entry with the same Id is
            // replaced and moves to the end of the stored list.
            profiles.RemoveAll(item => item.Id == profile.Id);
            profiles.Add(profile);
        }

        await SaveDataAsync(profileType);
    }

    public async Task DeleteProfilesAsync(ProfileType profileType, IEnumerable<ProfileData> profile)
    {
        await _loadDataTask;
        lock (_lock)
        {
            _profilesDict.TryGetValue(profileType, out List<ProfileData> profiles);
            foreach (var profileToDelete in profile)
            {
                // Matches by Id only, so the passed objects need not be the stored instances.
                profiles.RemoveAll(item => item.Id == profileToDelete.Id);
            }
        }

        await SaveDataAsync(profileType);
    }

    public async Task DeleteAllProfilesAsync(ProfileType profileType)
    {
        await _loadDataTask;
        lock (_lock)
        {
            _profilesDict.TryGetValue(profileType, out List<ProfileData> profiles);
            profiles.Clear();
        }

        await SaveDataAsync(profileType);
    }

    /// <summary>
    /// Waits for loading like the other members, so the dictionary is filled.
    /// </summary>
    public bool ExistsProfileId(ProfileType currentProfileType, ProfileData profile)
    {
        // Blocks the calling thread until loading completes.
        _loadDataTask.Wait();
        lock (_lock)
        {
            _profilesDict.TryGetValue(currentProfileType, out List<ProfileData> profiles);
            Log.Base.e("profiles: " + profiles);

            return profiles.Exists(item =>
            {
                Log.Base.e("profile: " + profile + ", item: " + item);

                return profile.Id == item.Id;
            });
        }
    }

    private async Task LoadDataAsync()
    {
        try
        {
            foreach (var profileType in AllProfiles)
            {
                var key = GetKey(profileType);

                // A missing key gives an empty list, so each loaded type has a list to edit.
                var profiles = await _settingsService.GetDataAsync<List<ProfileData>>(key) ?? [];

                lock (_lock)
                {
                    // TryAdd keeps any entry already present for the type.
                    _profilesDict.TryAdd(profileType, profiles);
                }
            }
        }
        catch (Exception e)
        {
            // A failed load is only logged; types not added before the failure stay absent from
            // the dictionary.
            Log.Base.e("Error while loading", e);
        }
    }

    private async Task SaveDataAsync(ProfileType profileType)
    {
        List<ProfileData> profiles = null;
        lock (_lock)
        {
            // A copy is serialized outside the lock, so a concurrent change cannot race with the
            // save.
            _profilesDict.TryGetValue(profileType, out profiles);
            profiles = profiles?.ToList();
        }

        if (profiles is not null)
        {
            var key = GetKey(profileType);
            await _settingsService.SetDataAsync(key, profiles);
        }
    }

    private static string GetKey(ProfileType profileType)
    {
        return $"{ProfileKey}_{profileType}";
    }
}
