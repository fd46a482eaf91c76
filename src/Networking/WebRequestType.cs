/*
 * Lists web request kinds, with GetFile listed beside the HTTP verbs.
 */
namespace Dravinor.Networking
{
    public enum WebRequestType
    {
        Get,
        GetFile,
        Post,
        Put,
        Patch,
        Delete
    }
}
