/*
 * Declares the storage location choices and the callback types that report a read's string or
 * object result or a write's integer result.
 */
using System;
using System.Security;
using Windows.Foundation;
using Windows.ApplicationModel;
using Windows.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace ValsaVia
{
    public enum eStorageClass
    {
        Default,
        Local,
        Roaming,
        Temp,
        XBLive,
    }
    public delegate void OnReadComplete(string result);
    public delegate void OnReadDictionaryComplete(System.Object result);
    public delegate void OnWriteComplete(int result);
}
