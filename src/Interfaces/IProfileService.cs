/*
 * Keeps the profiles of each profile type: list them, add or update one, delete some or all, and
 * check whether a profile's id already exists.
 */
using DraraRen.Model;

namespace DraraRen.Interfaces;

public interface IProfileService
{
    Task<IReadOnlyCollection<ProfileData>> GetAllAsync(ProfileType profileType);

    Task AddOrUpdateProfileAsync(ProfileType profileType, ProfileData profile);

    Task DeleteProfilesAsync(ProfileType profileType, IEnumerable<ProfileData> profile);

    Task DeleteAllProfilesAsync(ProfileType profileType);

    bool ExistsProfileId(ProfileType currentProfileType, ProfileData profile);
}
