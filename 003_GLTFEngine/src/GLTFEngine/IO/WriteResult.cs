/*
 * Reports where a write put the document, its buffer and its texture files. Setters are internal,
 * and nothing here sets an initial value.
 */
using System.Collections.Generic;

namespace GLTFEngine.IO
{
    public class WriteResult
    {
        public string PathToDocument { get; internal set; }

        public string PathToBuffer { get; internal set; }

        public List<string> PathsToTextures { get; internal set; }
    }
}
