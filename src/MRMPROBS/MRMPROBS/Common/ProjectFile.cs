using System;

namespace Zenronex.Altevio.RalsaBex
{
    public sealed partial class ChromatogramExtractor
    {
        public void SaveProjectFile(string filePath)
        {
            throw new NotImplementedException();
        }
    }
}
