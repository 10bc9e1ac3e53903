// Stand-in for WinRT's Windows.Storage.Streams.IRandomAccessStream, which the plug-in names in a delegate.
using System;

namespace Windows.Storage.Streams
{
    public interface IRandomAccessStream : IDisposable
    {
    }
}
