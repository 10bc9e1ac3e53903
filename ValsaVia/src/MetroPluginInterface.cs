/*
 * Declares two void delegate types with no parameters, LicenseChangedDel and UIThreadDelegate, for
 * callers that pass callbacks needing neither arguments nor a result.
 */
using System.Windows;
using Newtonsoft.Json;
using Windows.ApplicationModel.Store;
using Microsoft.Phone.Info;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;
using FlurryWP8SDK;
using System.Windows.Resources;
using Windows.Storage;
using System.Windows.Threading;
using Windows.ApplicationModel;
namespace ValsaVia
{
    public delegate void LicenseChangedDel();
    public delegate void UIThreadDelegate();
}
