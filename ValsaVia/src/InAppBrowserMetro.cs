/*
 * Declares the callback type that receives a finished asynchronous Windows Runtime operation.
 */
using System.Windows.Controls;
using Windows.ApplicationModel;
using Windows.Foundation;
namespace ValsaVia
{
    public delegate void OnCompleteDelegate(IAsyncInfo info);
}
