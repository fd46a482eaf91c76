/*
 * Declares a read-only string identifier that implementing types expose.
 */
namespace Dravinor.Base
{
    public interface IHasId
    {
        string Id { get; }
    }
}
