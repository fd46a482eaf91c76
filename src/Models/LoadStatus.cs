/*
 * Enumerates load states; Loaded shares LoadedFromServer's value and compares equal to it.
 */
namespace Dravinor.Models
{
    public enum LoadStatus
    {
        NotLoaded = 0,
        Loading,
        LoadedFromCache,
        LoadedFromServer,
        Failed,
        DataMissingOnServer,
        Loaded = LoadedFromServer
    }
}
