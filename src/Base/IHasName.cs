/*
 * Declares a read-only string name that implementing types expose.
 */
namespace Dravinor.Base
{
    public interface IHasName
    {
        string Name { get; }
    }
}
