// Stand-in for TriLibCore IContextualizedError: a load failure with the exception behind it and the load's context.
using System;

namespace TriLibCore
{
    public interface IContextualizedError
    {
        Exception GetInnerException();
    }
}
