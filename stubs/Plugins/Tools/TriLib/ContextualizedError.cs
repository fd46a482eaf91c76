// Stand-in for TriLibCore ContextualizedError: the error object handed to onError.
using System;

namespace TriLibCore
{
    public class ContextualizedError : Exception, IContextualizedError
    {
        readonly AssetLoaderContext m_Context;

        public ContextualizedError(Exception innerException, AssetLoaderContext context) : base(innerException.Message, innerException)
        {
            m_Context = context;
        }

        public Exception GetInnerException() => InnerException;
        public override string ToString() => $"Could not load {m_Context?.Filename}: {InnerException}";
    }
}
