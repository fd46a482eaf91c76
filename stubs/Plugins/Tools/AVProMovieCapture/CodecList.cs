// Stand-in for RenderHeads AVProMovieCapture CodecList: the codecs of one kind, found by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RenderHeads.Media.AVProMovieCapture
{
    public class CodecList : IEnumerable<Codec>
    {
        readonly List<Codec> m_Codecs;
        internal CodecList(IEnumerable<Codec> codecs) { m_Codecs = codecs.ToList(); }

        public Codec FindCodec(string name) =>
            string.IsNullOrEmpty(name) ? null : m_Codecs.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));

        public IEnumerator<Codec> GetEnumerator() => m_Codecs.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
